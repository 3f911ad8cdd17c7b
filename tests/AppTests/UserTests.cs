/*
 * Drives the app through a HostPhone on fresh storage, taking the user list from creation to
 * deletion. Each Do call sends one text command and returns the resulting screen text, which the
 * asserts search. The using block keeps one session, so each step starts from the screen and
 * current user that the step before left behind. After the session is disposed, a second host on
 * the same storage checks that the deletions lasted.
 */
using Xunit;

namespace AppTests
{
    public class UserTests
    {
        /// <summary>Users: new, view, edit, use, choose, rename the current one, delete it (lasting), never the last.</summary>
        [Fact]
        public void UsersAreAddedEditedUsedAndDeletedButNeverTheLast()
        {
            // The same storage path is handed to Phones.Host at the end, which is how persistence
            // is checked after the first HostPhone is disposed.
            string storage = Phones.NewStorage();
            using (var phone = new HostPhone(storage))
            {
                phone.Do("menu menu_main_users");
                phone.Do("menu menu_New");
                phone.Do("type Name Anna2");
                phone.Do("type DSMV d1");
                // Saving returns to the list, where the new user sits at row 1 behind the user
                // already at row 0.
                Assert.Contains("row 1: Anna2", phone.Do("tap Save"));
                phone.Do("tap list_Users 1");
                phone.Do("menu Edit");
                phone.Do("type ICD i9");
                phone.Do("tap Save");
                // Reopening row 1 shows the value typed at creation and the value added in the
                // edit together, so the edit kept the earlier field. Save is disabled in this
                // freshly opened view.
                string viewed = phone.Do("tap list_Users 1");
                Assert.Contains("DSMV EditText \"d1\"", viewed);
                Assert.Contains("ICD EditText \"i9\"", viewed);
                Assert.Contains("Save Button \"Save\" (disabled)", viewed);
                phone.Do("back");
                // A long press opens a choice list. Choice 2 makes row 1 the current user, which
                // the main screen then shows.
                phone.Do("long list_Users 1");
                Assert.Contains("main_user TextView \"Anna2\"", phone.Do("choose 2"));
                // The main-screen chooser lists users by index, so choice 0 goes back to the first
                // user and choice 1 returns to the new one.
                phone.Do("tap main_user_choose");
                Assert.Contains("main_user TextView \"Default user\"", phone.Do("choose 0"));
                phone.Do("tap main_user_choose");
                Assert.Contains("main_user TextView \"Anna2\"", phone.Do("choose 1"));
                phone.Do("menu menu_main_users");
                // Choice 0 on the long-press list opens the edit form. The rename shows on the
                // main screen because the renamed user is still the current one.
                phone.Do("long list_Users 1");
                phone.Do("choose 0");
                phone.Do("type Name Anna3");
                phone.Do("tap Save");
                Assert.Contains("main_user TextView \"Anna3\"", phone.Do("back"));

                phone.Do("menu menu_main_users");
                phone.Do("long list_Users 1");
                // Choice 1 deletes the row. Deleting the current user moves the main screen back
                // to the remaining user, and the list shows no error.
                string deleted = phone.Do("choose 1");
                Assert.DoesNotContain("Anna3", deleted);
                Assert.DoesNotContain("error:", deleted);
                Assert.Contains("main_user TextView \"Default user\"", phone.Do("back"));

                phone.Do("menu menu_main_users");
                // Row 0 is now the only user, so the delete is refused with a toast and the row
                // stays.
                phone.Do("long list_Users 0");
                string last = phone.Do("choose 1");
                Assert.Contains("row 0: Default user", last);
                Assert.Contains("toast: Unable to delete the user", last);
            }

            // This is a new host run with a single command on the same storage. Its chooser lists
            // only the remaining user at index 0, so the deletion was written to storage.
            string restarted = Phones.Host(storage, "tap main_user_choose");
            Assert.Contains("0 \"Default user\"", restarted);
            Assert.DoesNotContain("Anna3", restarted);
        }
    }
}
