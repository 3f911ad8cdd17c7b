using Xunit;

namespace AppTests
{
    public class InfoTests
    {
        /// <summary>Credits with the manifest's version, the science page, and the premium screen of the unpaid store.</summary>
        [Fact]
        public void A9_CreditsScienceInfoAndThePremiumScreenUnpaid()
        {
            using (var phone = new HostPhone(Phones.NewStorage()))
            {
                string credits = phone.Act("menu menu_main_credits");
                Assert.Contains("FCredits_AppTitle TextView \"SylaNia\"", credits);
                Assert.Contains("FCredits_AppVersion TextView \"1.0\"\n", credits);
                string science = phone.Act("tap FCredits_SciInfo");
                Assert.Contains("activity FSciInfo", science);
                Assert.Matches("FSciInfo_Text TextView \"[^\"]{20,}", science);
                Assert.Contains("activity FCredits", phone.Act("menu home"));
                phone.Act("back");

                phone.Act("menu menu_main_collections");
                phone.Act("tap EditMyCollection");
                phone.Act("tap FCollection_Cards");
                Assert.Contains("This function needs the premium version.", phone.Act("menu ConfigureCardsMenu_AddCard"));
                Assert.Contains("activity FPremium \"Go premium\"", phone.Act("button positive"));
                phone.Act("tap premium99");
                string unpaid = phone.Act("tap premium_month");
                Assert.DoesNotContain("Premium version active", unpaid);
                Assert.Contains("activity FPremium", unpaid);
                phone.Act("back");
                string still = phone.Act("menu ConfigureCardsMenu_AddCard");
                Assert.Contains("This function needs the premium version.", still);
                Assert.DoesNotContain("FEditCard", still);
            }
        }
    }
}
