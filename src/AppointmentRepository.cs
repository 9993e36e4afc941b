/*
 * Stores polled appointments in the PostgreSQL appointments table through Npgsql. Each call opens
 * its own connection and writes the whole batch inside one transaction. Every row goes through an
 * INSERT ... ON CONFLICT (id) upsert, so handing the same appointment in twice leaves one row
 * holding the latest values.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace SalonBooking;

internal sealed class AppointmentRepository
{
    /// <summary>
    /// EXCLUDED names the row the INSERT proposed, so when the id is already present every column
    /// except id is overwritten with the incoming values.
    /// </summary>
    private const string UpsertSql = @"
        INSERT INTO appointments (id, location, client_name, service, starts_at, updated_at)
        VALUES (@id, @location, @client_name, @service, @starts_at, @updated_at)
        ON CONFLICT (id) DO UPDATE SET
            location = EXCLUDED.location,
            client_name = EXCLUDED.client_name,
            service = EXCLUDED.service,
            starts_at = EXCLUDED.starts_at,
            updated_at = EXCLUDED.updated_at";

    private readonly string _connectionString;

    public AppointmentRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Writes the batch in one transaction: new ids are inserted, known ids updated.
    /// </summary>
    public async Task UpsertAsync(IReadOnlyList<Appointment> appointments, CancellationToken ct)
    {
        using var connection = new NpgsqlConnection(_connectionString);
        await connection.OpenAsync(ct).ConfigureAwait(false);
        using NpgsqlTransaction transaction = connection.BeginTransaction();
        // An empty batch runs no command and commits an empty transaction.
        foreach (Appointment appointment in appointments)
        {
            // Each appointment gets its own command, and all of them share the transaction. If any
            // row throws, CommitAsync is never reached, and disposing the uncommitted transaction
            // rolls the whole batch back.
            using var command = new NpgsqlCommand(UpsertSql, connection, transaction);
            command.Parameters.AddWithValue("id", appointment.Id);
            command.Parameters.AddWithValue("location", appointment.Location);
            command.Parameters.AddWithValue("client_name", appointment.ClientName);
            command.Parameters.AddWithValue("service", appointment.Service);
            command.Parameters.AddWithValue("starts_at", appointment.StartsAt);
            command.Parameters.AddWithValue("updated_at", appointment.UpdatedAt);
            await command.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        await transaction.CommitAsync(ct).ConfigureAwait(false);
    }
}
