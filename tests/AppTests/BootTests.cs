/*
 * Boots a host phone twice on one storage folder to check the start-input-on-boot preference and
 * how an NFC tag is handled when no activity is shown. The first session finds the preference
 * ticked, leaves the app, simulates a boot and reads an unbound tag. That tag must open the
 * unknown-card preview and post a notification, and the input-start toast must not appear. The
 * second session reuses the saved state: opening preferences must show that toast and read the
 * preference as unticked.
 */
using Xunit;

namespace AppTests
{
    public class BootTests
    {
        /// <summary>
        /// The test treats the presence of this toast in the output as the sign that an input start
        /// was attempted.
        /// </summary>
        private const string InputStarted = "toast: Unable to start Input Receiver - No device associated";

        /// <summary>The service starts the input on boot only when the setting says so; FNFCFilter forwards a tag with the app in the background.</summary>
        [Fact]
        public void TheServiceStartsInputOnBootAsSetAndFNFCFilterForwardsATag()
        {
            string storage = Phones.NewStorage();
            using (var phone = new HostPhone(storage))
            {
                phone.Do("menu menu_main_preferences");
                Assert.Contains("\"Start input devices on boot\" = [x]", phone.Do("pref StartInputOnBoot"));
                phone.Do("back");
                Assert.Contains("(no activity)", phone.Do("back"));
                Assert.Contains("(no activity)", phone.Do("boot"));
                string tagged = phone.Do("nfc 0A0B");
                Assert.Contains("activity FPreviewCard \"Unknown card\"", tagged);
                Assert.Contains("notification #1 Unknown card: This tag is not bound to any card (1)", tagged);
                Assert.DoesNotContain(InputStarted, phone.Output);
            }

            using (var phone = new HostPhone(storage))
            {
                phone.Do("menu menu_main_preferences");
                Assert.Contains(InputStarted, phone.Output);
                Assert.Contains("\"Start input devices on boot\" = [ ]", phone.Do("pref StartInputOnBoot"));
            }

            // A last run through Phones.Host on the same storage, asking only for the screen, must
            // not show the toast either.
            Assert.DoesNotContain(InputStarted, Phones.Host(storage, "screen"));
        }
    }
}
