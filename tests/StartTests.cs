/*
 * Checks that MainForm, created with no credentials file present, becomes visible and its
 * labelPollStatus control asks for credentials.
 */
using System.IO;
using Xunit;

namespace SalonBooking.Tests;

public class StartTests
{
    [Fact]
    public void WithoutSavedCredentials_TheWindowOpensAndAsksForThem()
    {
        File.Delete(PollCheckpointStore.AppDataFile("credentials.json"));

        // As Program.Main creates it; Application.Run then shows it.
        using var form = new MainForm();
        form.Show();

        Assert.True(form.Visible);
        Assert.Equal("Enter credentials and click Save to start polling.", form.Controls["labelPollStatus"].Text);
    }
}
