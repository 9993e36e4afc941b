using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SalonBooking;

public partial class MainForm : Form
{
    private readonly AppointmentRepository _repository;

    // Lifetime token for background work. Cancelled on exit.
    private readonly CancellationTokenSource _lifetimeCts = new();

    private AppointmentPollingService? _pollingService;

    // While false, SetVisibleCore keeps the form hidden (used when starting
    // straight into the tray).
    private bool _allowVisible = true;

    // Set to true once the shutdown path has begun; guards against Close()
    // recursion when FormClosing fires again after DisposeAsync.
    private bool _isShuttingDown;

    // Set to true only by an explicit Exit action (tray "Exit").
    private bool _isExiting;

    // Tracks the last poll error state so that repeated poll failures on
    // every interval tick do not repeatedly force the form visible.
    private bool _lastPollIsError;

    public MainForm()
    {
        InitializeComponent();

        LoadSavedCredentials();

        var db = DatabaseSettings.LoadOrCreateDefault();
        _repository = new AppointmentRepository(db.ToConnectionString());

        FormClosing += MainForm_FormClosing;
        // FormClosing cancels this source; it is disposed only with the form.
        Disposed += (_, _) => _lifetimeCts.Dispose();

        // Only saved, usable credentials start hidden; otherwise the form opens normally so they
        // can be entered.
        if (HasUsableCredentials())
        {
            // Start hidden in the tray: SetVisibleCore suppresses the form
            // until RestoreFromTray allows it again.
            _allowVisible = false;
            ShowInTaskbar = false;

            notifyIcon.Visible = true;
            // Runs without being awaited; the constructor finishes and the message loop starts
            // while verification proceeds.
            _ = VerifyAndStartPollingAtStartupAsync();
        }
        else
        {
            SetPollStatus("Enter credentials and click Save to start polling.", false);
        }
    }

    /// <summary>
    /// These return the raw text, untrimmed.
    /// </summary>
    public string ClientId => textBoxClientId.Text;

    public string ClientSecret => textBoxClientSecret.Text;

    public string LocationFilter => textBoxLocation.Text;

    // --- Form-level event handling ---

    /// <summary>
    /// Suppresses the form's visibility when <see cref="_allowVisible"/> is
    /// false, including explicit <c>Show()</c> calls.
    /// </summary>
    protected override void SetVisibleCore(bool value)
    {
        if (!_allowVisible)
        {
            value = false;

            // Make sure the handle exists so the hidden state is applied.
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
        }

        base.SetVisibleCore(value);
    }

    // --- Credential persistence ---

    private void LoadSavedCredentials()
    {
        if (CredentialStore.TryLoad(out CredentialStore.Credentials saved))
        {
            textBoxClientId.Text = saved.ClientId;
            textBoxClientSecret.Text = saved.ClientSecret;
            textBoxLocation.Text = saved.Location;
        }
    }

    private bool HasUsableCredentials()
    {
        // Location is optional: an empty filter means "catch appointments
        // created at any location".
        return !string.IsNullOrWhiteSpace(textBoxClientId.Text)
            && !string.IsNullOrEmpty(textBoxClientSecret.Text);
    }

    // --- Button handlers ---

    private async void ButtonVerify_Click(object? sender, EventArgs e)
    {
        // Trim in place so subsequent reads of textBoxClientId.Text (e.g. the
        // HasUsableCredentials() check or the Save button) do not see a
        // leading/trailing whitespace character.
        string clientId = textBoxClientId.Text.Trim();
        if (textBoxClientId.Text != clientId)
        {
            textBoxClientId.Text = clientId;
        }

        buttonVerify.Enabled = false;
        buttonSave.Enabled = false;
        SetStatus("Verifying...", isError: false);

        try
        {
            CredentialVerifier.VerificationResult result = await CredentialVerifier.VerifyAsync(
                clientId,
                textBoxClientSecret.Text,
                _lifetimeCts.Token);

            // The form can be disposed while verification is awaited; controls must not be touched
            // after that.
            if (IsDisposed)
            {
                return;
            }

            SetStatus(
                result.Success ? "Credentials verified." : "Verification failed: " + result.ErrorMessage,
                isError: !result.Success);
        }
        catch (OperationCanceledException)
        {
            // Window is closing; nothing to update.
        }
        finally
        {
            if (!IsDisposed)
            {
                buttonVerify.Enabled = true;
                buttonSave.Enabled = true;
            }
        }
    }

    private async void ButtonSave_Click(object? sender, EventArgs e)
    {
        // AcceptButton is buttonSave, so pressing Enter in any text box also lands here and asks
        // for confirmation.
        DialogResult confirmation = MessageBox.Show(
            "Are you sure you want to change these credentials? "
            + "Altering these credentials may disrupt application functionality.",
            "Confirm credential update",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        if (confirmation != DialogResult.Yes)
        {
            return;
        }

        // Normalise the text boxes in place (as the Verify button does) so the
        // trimmed values are both what gets persisted and what the user sees.
        string clientId = textBoxClientId.Text.Trim();
        if (textBoxClientId.Text != clientId)
        {
            textBoxClientId.Text = clientId;
        }

        string location = textBoxLocation.Text.Trim();
        if (textBoxLocation.Text != location)
        {
            textBoxLocation.Text = location;
        }

        try
        {
            // The secret is stored exactly as typed; only the ID and location are trimmed.
            CredentialStore.Save(new CredentialStore.Credentials(clientId, textBoxClientSecret.Text, location));
            SetStatus("Credentials saved.", isError: false);
        }
        catch (Exception exception)
        {
            SetStatus("Save failed: " + exception.Message, isError: true);
            return;
        }

        // A whitespace-only secret still passes this check, since only the ID is tested for
        // whitespace.
        if (HasUsableCredentials())
        {
            await StartOrRestartPollerAsync();
        }
    }

    private async Task StartOrRestartPollerAsync()
    {
        // Detach the field before awaiting disposal so a second Save or a closing form never
        // disposes the same instance twice.
        AppointmentPollingService? old = _pollingService;
        _pollingService = null;
        if (old is not null)
        {
            await old.DisposeAsync();
        }

        // The form may have been disposed, or a restart that ran meanwhile may have started a
        // poller, while the old poller was shutting down.
        if (IsDisposed || _pollingService is not null)
        {
            return;
        }

        var client = new AppointmentsApiClient(new AccessTokenProvider(
            textBoxClientId.Text.Trim(), textBoxClientSecret.Text));

        // Reset so the first failure of the new poller restores a hidden window again.
        _lastPollIsError = false;

        // Progress<T> is created on the UI thread, so this callback runs there and may touch
        // controls directly.
        var progress = new Progress<PollStatus>(s =>
        {
            if (IsDisposed)
            {
                return;
            }

            SetPollStatus(s.Message, s.IsError);

            // Restore the form when polling switches into an error state while
            // the window is hidden. The _lastPollIsError guard ensures no
            // repeated restores for consecutive failures.
            if (s.IsError && !_lastPollIsError && !Visible)
            {
                RestoreFromTray();
            }

            // A success clears the flag, so the next failure after a recovery restores the window
            // once more.
            _lastPollIsError = s.IsError;
        });

        // An empty location means appointments from any location are fetched.
        string location = textBoxLocation.Text.Trim();

        _pollingService = new AppointmentPollingService(
            client,
            OnAppointmentsReceivedAsync,
            progress,
            location);

        SetPollStatus("Starting...", isError: false);
        _pollingService.Start();
    }

    private Task OnAppointmentsReceivedAsync(
        IReadOnlyList<Appointment> appointments,
        CancellationToken ct)
    {
        // Upsert every batch received from the poller.
        return _repository.UpsertAsync(appointments, ct);
    }

    private async void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // X button, Alt+F4, and programmatic Close() with default reason all
        // route here. Keep the polling service running and hide to the tray.
        if (!_isExiting && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            HideToTray();
            return;
        }

        // Explicit Exit action (tray "Exit") or shutdown-initiated Close().
        // Guard against re-entry once shutdown has already begun.
        if (_isShuttingDown)
        {
            return;
        }

        _isShuttingDown = true;
        _isExiting = true;
        // Cancel before the first await: an async void handler returns to WinForms at its first
        // await, so a Cancel set later would be ignored and the form would close while disposal is
        // still running.
        e.Cancel = true;

        // Cancel first so an in-flight verification or poll stops before DisposeAsync waits on it.
        _lifetimeCts.Cancel();
        if (_pollingService is not null)
        {
            try
            {
                await _pollingService.DisposeAsync();
            }
            catch
            {
                // Shutdown: swallow any unobserved polling exceptions.
            }

            _pollingService = null;
        }

        // Hide the icon before closing so no orphaned icon stays in the tray.
        notifyIcon.Visible = false;
        // This re-enters MainForm_FormClosing; _isExiting skips the tray branch and
        // _isShuttingDown returns without cancelling, so this second close goes through.
        Close();
    }

    private async Task VerifyAndStartPollingAtStartupAsync()
    {
        try
        {
            CredentialVerifier.VerificationResult result = await CredentialVerifier.VerifyAsync(
                textBoxClientId.Text.Trim(),
                textBoxClientSecret.Text,
                _lifetimeCts.Token);

            if (IsDisposed)
            {
                return;
            }

            if (result.Success)
            {
                SetStatus("Credentials verified.", isError: false);
                await StartOrRestartPollerAsync();
            }
            else
            {
                SetStatus("Verification failed: " + result.ErrorMessage, isError: true);
                SetPollStatus("Not started — fix credentials and click Save.", isError: true);
                // The form started hidden, so a failed startup check must show the window or the
                // failure would go unseen.
                RestoreFromTray();
            }
        }
        catch (OperationCanceledException)
        {
            // Shutdown path from FormClosing cancelled the CTS before
            // Verify returned.
        }
    }

    // --- Tray lifecycle ---

    private void HideToTray()
    {
        // Icon first so it is visible before the window disappears; hides the
        // form entirely (not minimize-to-taskbar).
        notifyIcon.Visible = true;
        // Before Hide: under Mono this recreates the handle and would show the window again.
        ShowInTaskbar = false;
        Hide();
    }

    private void RestoreFromTray()
    {
        // Allow the form to become visible again before calling Show().
        _allowVisible = true;
        ShowInTaskbar = true;
        Show();
        if (WindowState == FormWindowState.Minimized)
        {
            WindowState = FormWindowState.Normal;
        }
        BringToFront();
        Activate();
    }

    private void TrayMenuItemShow_Click(object? sender, EventArgs e)
    {
        RestoreFromTray();
    }

    private void TrayMenuItemExit_Click(object? sender, EventArgs e)
    {
        // Without this flag the resulting UserClosing reason would send the form back to the tray.
        _isExiting = true;
        Close();
    }

    private void NotifyIcon_DoubleClick(object? sender, EventArgs e)
    {
        RestoreFromTray();
    }

    private void SetStatus(string message, bool isError)
    {
        labelStatus.ForeColor = isError ? Color.Firebrick : SystemColors.GrayText;
        labelStatus.Text = message;
    }

    private void SetPollStatus(string message, bool isError)
    {
        labelPollStatus.ForeColor = isError ? Color.Firebrick : SystemColors.GrayText;
        labelPollStatus.Text = message;
    }
}
