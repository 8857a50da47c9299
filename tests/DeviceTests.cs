/*
 * Tests for device features: the notification prompt and pushed messages, matching spoken recipe
 * names, the video button and sharing by email. The prompt state lives in PlayerPrefs and the
 * subscribed topics in the messaging stub, so the first test restarts the app on the same data
 * folder to show both survive a restart.
 */
using Firebase.Messaging;
using UnityEngine;
using Xunit;

[Collection("app")]
public class DeviceTests
{
	readonly AppFixture fixture;

	public DeviceTests(AppFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void everyFifthRecipeAsksForNotificationsUntilTheyAreRegistered()
	{
		string folder = fixture.newFolder();
		Player app = fixture.start(folder);
		// Four recipe views stay silent; the fifth is the one that asks.
		for (int i = 0; i < 4; i++)
		{
			Assert.DoesNotContain("confirm", app.Run("say lemon tart"));
		}
		Assert.Contains("confirm Notifications: Would you like Hello Table to send you notifications?", app.Run("say lemon tart"));
		app.Run("yes");
		// Answering yes records the registration in PlayerPrefs and subscribes to both topics.
		Assert.Equal(1, PlayerPrefs.GetInt("ht_firebaseregistered"));
		Assert.Equal(new[] { "PelviRen", "PelviRenDev" }, FirebaseMessaging.topics);
		// Once registered, five more views, a full round, bring no prompt again.
		for (int i = 0; i < 5; i++)
		{
			Assert.DoesNotContain("confirm", app.Run("say lemon tart"));
		}
		Assert.Contains("alert Hello from Hello Table: Dinner is ready", app.Run("push Dinner is ready"));
		app.quit();

		// A new app on the same folder must pick up the saved registration and still show pushed
		// messages.
		app = fixture.start(folder);
		Assert.Equal(new[] { "PelviRen", "PelviRenDev" }, FirebaseMessaging.topics);
		Assert.Contains("alert Hello from Hello Table: Welcome back", app.Run("push Welcome back"));
	}

	[Fact]
	public void aMessageWithinTenSecondsOfResumingIsNotAlerted()
	{
		Player app = fixture.start();
		// Before the user agrees to notifications, a pushed message is not shown.
		Assert.DoesNotContain("alert", app.Run("push Before registering"));
		for (int i = 0; i < 5; i++)
		{
			app.Run("say pancakes");
		}
		app.Run("yes");
		app.Run("pause");
		app.Run("resume");
		// The first message right after resuming is dropped, while the next one is expected to be
		// shown.
		Assert.DoesNotContain("alert", app.Run("push While waking up"));
		Assert.Contains("alert Hello from Hello Table: Later on", app.Run("push Later on"));
	}

	[Fact]
	public void aSpokenNameIsTriedAgainWithAmpersandWithoutApostropheAndAsBbq()
	{
		Player app = fixture.start();
		// The spoken "and" only matches once it is tried as "&"; the recorder panel is closed
		// afterwards.
		Assert.StartsWith("== recipe details ==\nChicken  & LEEK PIE", app.Run("say Chicken and Leek Pie"));
		Assert.False(app.recorder.gameObject.activeSelf);
		Assert.StartsWith("== recipe details ==\nShepherds  PIE", app.Run("say shepherd's pie"));
		// Both "barbecue" and "barbecued" are expected to be tried as "BBQ".
		Assert.StartsWith("== recipe details ==\nBBQ  PORK RIBS", app.Run("say barbecue pork ribs"));
		Assert.StartsWith("== recipe details ==\nBBQ  CHICKEN WINGS", app.Run("say barbecued chicken wings"));
	}

	[Fact]
	public void theVideoButtonPlaysTheRecipeVideoAndIsHiddenWithoutOne()
	{
		Player app = fixture.start();
		Assert.Contains("Watch the video", app.Run("say bbq pork ribs"));
		Assert.Contains("video playing: https://video.example/watch?v=bbq-pork-ribs", app.Run("video"));
		// Pancakes have no video, so the button is left out of that screen.
		Assert.DoesNotContain("Watch the video", app.Run("say pancakes"));
	}

	[Fact]
	public void sharingTheAppSendsAnEmail()
	{
		Assert.Contains("email to  bcc hello@pelviren.example: You should see this App\nHi, Look what I just got.", fixture.start().Run("share"));
	}
}
