-- The table that polled appointments are upserted into; applied with psql by run.sh.
CREATE TABLE IF NOT EXISTS appointments (
    id text PRIMARY KEY,
    location text NOT NULL,
    client_name text NOT NULL,
    service text NOT NULL,
    starts_at timestamptz NOT NULL,
    updated_at timestamptz NOT NULL
);
