// Stand-in for the android.R and Manifest classes of Mono.Android: the framework ids and
// permission names the code uses, with Android's values.
namespace Android
{
    public sealed class Manifest
    {
        private Manifest() { }

        public sealed class Permission
        {
            private Permission() { }

            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        private Resource() { }

        public sealed class Drawable
        {
            private Drawable() { }

            public const int IcDialogAlert = 17301543;
            public const int IcDialogInfo = 17301659;
        }

        public sealed class Id
        {
            private Id() { }

            public const int Content = 16908290;
            public const int Home = 16908332;
            public const int List = 16908298;
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
        }

        public sealed class Layout
        {
            private Layout() { }

            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}
