// Part of the Android stand-in: writes what the user sees as text (Device.Screen).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Graphics.Drawables;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using ViewPager = Android.Support.V4.View.ViewPager;

namespace Android.Driver
{
    internal static class ScreenText
    {
        /// <summary>The children the user sees: a pager shows only its current page.</summary>
        public static IEnumerable<View> ShownChildren(View view)
        {
            if (view is ViewPager pager)
            {
                View page = pager.CurrentPageView;
                return page == null ? Enumerable.Empty<View>() : new[] { page };
            }
            if (view is ViewGroup group)
            {
                return group.Children.ToList();
            }
            return Enumerable.Empty<View>();
        }

        public static void Write(StringBuilder text)
        {
            Activity activity = Phone.Top;
            if (activity == null)
            {
                text.AppendLine("(no activity)");
                return;
            }
            bool up = (activity as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar.HomeAsUp == true;
            text.AppendLine("activity " + activity.GetType().Name + " \"" + activity.Title + "\"" + (up ? " [up]" : string.Empty));
            foreach (View child in activity.ContentRoot.Children.ToList())
            {
                WriteView(text, child, 1);
            }
            foreach (PreferenceFragment fragment in activity.FragmentManager.Fragments.OfType<PreferenceFragment>())
            {
                foreach (Preference preference in fragment.Preferences)
                {
                    WritePreference(text, preference);
                }
            }
            if (activity.OptionsMenu != null && activity.OptionsMenuShown)
            {
                List<SimpleMenuItem> items = activity.OptionsMenu.All().Where(i => i.IsVisible).ToList();
                if (items.Count > 0)
                {
                    text.AppendLine("menu: " + string.Join(", ", items.Select(Describe)));
                }
            }
            if (Phone.PickerActivity != null)
            {
                text.AppendLine("picker: " + Phone.PickerIntent);
            }
            Dialog dialog = Phone.OpenDialog;
            if (dialog != null)
            {
                WriteDialog(text, dialog);
            }
            SimpleContextMenu menu = Phone.ContextMenu;
            if (menu != null && Phone.ContextMenuActivity == activity)
            {
                List<SimpleMenuItem> items = menu.All().Where(i => i.IsVisible).ToList();
                text.AppendLine("context menu \"" + menu.HeaderTitle + "\": " + string.Join(", ", items.Select((item, n) => n + " \"" + item.Title + "\"")));
            }
        }

        private static string Describe(SimpleMenuItem item)
        {
            string name = ResourceTable.NameOf(item.ItemId) ?? item.ItemId.ToString();
            return name + (item.Title == null ? string.Empty : " \"" + item.Title + "\"") + (item.Icon == null ? string.Empty : " [" + item.Icon.Name + "]");
        }

        private static void WritePreference(StringBuilder text, Preference preference)
        {
            if (preference.IsCategory)
            {
                text.AppendLine("  [" + preference.Title + "]");
                return;
            }
            string value = preference.Describe();
            text.AppendLine("  pref " + preference.Key + " " + preference.GetType().Name + " \"" + preference.Title + "\"" + (value == null ? string.Empty : " = " + value));
        }

        private static void WriteDialog(StringBuilder text, Dialog dialog)
        {
            string kind = dialog is DatePickerDialog ? "date picker" : dialog is TimePickerDialog ? "time picker" : "dialog";
            text.Append(kind + (dialog.TitleText == null ? string.Empty : " \"" + dialog.TitleText + "\""));
            if (dialog is DatePickerDialog date)
            {
                // Android counts DatePickerDialog months from 0, so MonthOfYear gets one added
                // before printing: month 0 with day 5 prints as "-01-05".
                text.Append(" " + date.Year.ToString("0000") + "-" + (date.MonthOfYear + 1).ToString("00") + "-" + date.DayOfMonth.ToString("00"));
            }
            if (dialog is TimePickerDialog time)
            {
                text.Append(" " + time.HourOfDay.ToString("00") + ":" + time.Minute.ToString("00"));
            }
            text.AppendLine(dialog.IsCancelable ? string.Empty : " [not cancelable]");
            if (dialog.Message != null)
            {
                text.AppendLine("  message: " + dialog.Message);
            }
            if (dialog.Items != null)
            {
                for (int i = 0; i < dialog.Items.Length; i++)
                {
                    // CheckedItems is read at the same index as Items. A multi-choice dialog
                    // prints "0 [x] "A"", and a plain list prints "0 "A"".
                    string box = dialog.CheckedItems == null ? string.Empty : dialog.CheckedItems[i] ? "[x] " : "[ ] ";
                    text.AppendLine("  " + i + " " + box + "\"" + dialog.Items[i] + "\"");
                }
            }
            if (dialog.CustomView != null)
            {
                WriteView(text, dialog.CustomView, 1);
            }
            if (dialog.Buttons.Count > 0)
            {
                text.AppendLine("  buttons: " + string.Join(", ", dialog.Buttons.Select(b => ((Android.Content.DialogButtonType)b.Key).ToString().ToLowerInvariant() + " \"" + b.Value.Text + "\"")));
            }
        }

        private static void WriteView(StringBuilder text, View view, int depth)
        {
            string id = view.Id == -1 ? null : ResourceTable.NameOf(view.Id);
            string state = State(view);
            // A view with no resource name and no state text gets no line of its own, and its
            // children keep its depth, so plain layout wrappers add no indentation. List views and
            // pagers always get a line so that their rows or page line hang under them.
            bool shown = id != null || state.Length > 0 || view is AdapterView || view is ViewPager;
            string indent = new string(' ', depth * 2);
            if (shown)
            {
                text.AppendLine(indent + (id ?? "-") + " " + (view.XmlName ?? view.GetType().Name) + state);
            }
            // A gone view that is shown still gets its own line, marked " (gone)" by State, but
            // nothing below it is written.
            if (view.Visibility == ViewStates.Gone)
            {
                return;
            }
            int inner = shown ? depth + 1 : depth;
            if (view is ListView list)
            {
                for (int i = 0; i < list.ChildCount; i++)
                {
                    text.AppendLine(indent + "  row " + i + ": " + string.Join(" | ", RowTexts(list.GetChildAt(i))));
                }
                return;
            }
            if (view is Spinner)
            {
                return;
            }
            if (view is ViewPager pager)
            {
                object page = pager.CurrentPage;
                string title = pager.Adapter?.GetPageTitleFormatted(pager.CurrentItem)?.ToString();
                text.AppendLine(indent + "  page " + pager.CurrentItem + " of " + (pager.Adapter?.Count ?? 0) + (title == null ? string.Empty : " \"" + title + "\"") + (page == null ? string.Empty : " " + page.GetType().Name));
            }
            foreach (View child in ShownChildren(view))
            {
                WriteView(text, child, inner);
            }
        }

        private static string State(View view)
        {
            var state = new StringBuilder();
            if (view is TextView textView && textView.Text.Length > 0)
            {
                state.Append(" \"" + textView.Text.Replace("\n", "\\n") + "\"");
            }
            if (view is CompoundButton box)
            {
                state.Append(box.Checked ? " [x]" : " [ ]");
            }
            if (view is ProgressBar progress)
            {
                state.Append(progress.Indeterminate ? " (busy)" : " " + progress.Progress + "%");
            }
            if (view is ImageView image && image.Drawable != null)
            {
                state.Append(" [" + image.Drawable.Describe() + "]");
            }
            if (view is Spinner spinner)
            {
                // The spinner's first child gives the shown text: a TextView's own text, else the
                // row texts joined by " | ". The result reads like " selected 2 "Red" of 5".
                string shown = (spinner.GetChildAt(0) as TextView)?.Text ?? (spinner.GetChildAt(0) == null ? null : string.Join(" | ", RowTexts(spinner.GetChildAt(0))));
                state.Append(" selected " + spinner.SelectedItemPosition + (shown == null ? string.Empty : " \"" + shown + "\"") + " of " + (spinner.Adapter?.Count ?? 0));
            }
            if (!view.Enabled)
            {
                state.Append(" (disabled)");
            }
            if (view.Visibility == ViewStates.Gone)
            {
                state.Append(" (gone)");
            }
            else if (view.Visibility == ViewStates.Invisible)
            {
                state.Append(" (invisible)");
            }
            return state.ToString();
        }

        /// <summary>The texts of a row, and the colour of a shape in it.</summary>
        private static IEnumerable<string> RowTexts(View row)
        {
            if (row.Visibility == ViewStates.Gone)
            {
                yield break;
            }
            if (row is TextView textView && textView.Text.Length > 0)
            {
                yield return textView.Text.Replace("\n", "\\n");
            }
            if (row is ImageView image && image.Drawable is GradientDrawable shape && shape.Color.HasValue)
            {
                yield return Android.Graphics.Color.Name(shape.Color.Value);
            }
            foreach (View child in ShownChildren(row))
            {
                foreach (string text in RowTexts(child))
                {
                    yield return text;
                }
            }
        }
    }
}
