using Xunit;

namespace AppTests
{
    public class UserTests
    {
        /// <summary>Users: new, view, edit, use, choose, delete the current one (lasting), never the last.</summary>
        [Fact]
        public void A4_UsersAreAddedEditedUsedAndDeletedButNeverTheLast()
        {
            string storage = Phones.NewStorage();
            using (var phone = new HostPhone(storage))
            {
                phone.Act("menu menu_main_users");
                phone.Act("menu menu_New");
                phone.Act("type Name Anna2");
                phone.Act("type DSMV d1");
                Assert.Contains("row 1: Anna2", phone.Act("tap Save"));
                phone.Act("tap list_Users 1");
                phone.Act("menu Edit");
                phone.Act("type ICD i9");
                phone.Act("tap Save");
                string viewed = phone.Act("tap list_Users 1");
                Assert.Contains("DSMV EditText \"d1\"", viewed);
                Assert.Contains("ICD EditText \"i9\"", viewed);
                Assert.Contains("Save Button \"Save\" (disabled)", viewed);
                phone.Act("back");
                phone.Act("long list_Users 1");
                Assert.Contains("main_user TextView \"Anna2\"", phone.Act("choose 2"));
                phone.Act("tap main_user_choose");
                Assert.Contains("main_user TextView \"Default user\"", phone.Act("choose 0"));
                phone.Act("tap main_user_choose");
                Assert.Contains("main_user TextView \"Anna2\"", phone.Act("choose 1"));

                phone.Act("menu menu_main_users");
                phone.Act("long list_Users 1");
                string deleted = phone.Act("choose 1");
                Assert.DoesNotContain("Anna2", deleted);
                Assert.DoesNotContain("error:", deleted);
                Assert.Contains("main_user TextView \"Default user\"", phone.Act("back"));

                phone.Act("menu menu_main_users");
                phone.Act("long list_Users 0");
                string last = phone.Act("choose 1");
                Assert.Contains("row 0: Default user", last);
                Assert.Contains("toast: Unable to delete the user", last);
            }

            string restarted = Phones.Host(storage, "tap main_user_choose");
            Assert.Contains("0 \"Default user\"", restarted);
            Assert.DoesNotContain("Anna2", restarted);
        }
    }
}
