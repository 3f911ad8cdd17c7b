/*
 * Checks the credits screen and the science page it opens. It then checks that adding a card
 * without premium leads to the premium screen, and that with no purchase made the action stays
 * blocked.
 */
using Xunit;

namespace AppTests
{
    public class InfoTests
    {
        /// <summary>Credits with the manifest's version, the science page, and the premium screen of the unpaid store.</summary>
        [Fact]
        public void CreditsScienceInfoAndThePremiumScreenUnpaid()
        {
            using (var phone = new HostPhone(Phones.NewStorage()))
            {
                string credits = phone.Do("menu menu_main_credits");
                Assert.Contains("FCredits_AppTitle TextView \"SylaNia\"", credits);
                // The trailing newline makes the version match only when it is exactly 1.0.
                Assert.Contains("FCredits_AppVersion TextView \"1.0\"\n", credits);
                string science = phone.Do("tap FCredits_SciInfo");
                Assert.Contains("activity FSciInfo", science);
                // Requires at least 20 characters inside the quoted value, so an empty or very
                // short page fails.
                Assert.Matches("FSciInfo_Text TextView \"[^\"]{20,}", science);
                // Home from the science page returns to credits, not to the main screen.
                Assert.Contains("activity FCredits", phone.Do("menu home"));
                phone.Do("back");

                phone.Do("menu menu_main_collections");
                phone.Do("tap EditMyCollection");
                phone.Do("tap FCollection_Cards");
                Assert.Contains("This function needs the premium version.", phone.Do("menu ConfigureCardsMenu_AddCard"));
                Assert.Contains("activity FPremium \"Go premium\"", phone.Do("button positive"));
                phone.Do("tap premium99");
                // No purchase exists on this phone, so tapping the monthly option leaves the
                // premium screen open and the version inactive.
                string unpaid = phone.Do("tap premium_month");
                Assert.DoesNotContain("Premium version active", unpaid);
                Assert.Contains("activity FPremium", unpaid);
                phone.Do("back");
                string still = phone.Do("menu ConfigureCardsMenu_AddCard");
                Assert.Contains("This function needs the premium version.", still);
                // Still blocked after the premium screen is left: the message shows again and the
                // card editor never opens.
                Assert.DoesNotContain("FEditCard", still);
            }
        }
    }
}
