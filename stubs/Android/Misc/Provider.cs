// Stand-in for Android.Provider (Mono.Android): the content URIs and column names of contacts and
// media, with Android's values.
namespace Android.Provider
{
    public sealed class ContactsContract
    {
        private ContactsContract() { }

        public sealed class CommonDataKinds
        {
            private CommonDataKinds() { }

            public sealed class Phone
            {
                private Phone() { }

                public const string Number = "data1";

                public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");

                public static class InterfaceConsts
                {
                    public const string DisplayName = "display_name";
                    public const string Id = "_id";
                }
            }
        }
    }

    public sealed class MediaStore
    {
        private MediaStore() { }

        public static class MediaColumns
        {
            public const string Data = "_data";
        }

        public sealed class Audio
        {
            private Audio() { }

            public sealed class Media
            {
                private Media() { }

                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }

        public sealed class Images
        {
            private Images() { }

            public sealed class Media
            {
                private Media() { }

                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }

        public sealed class Video
        {
            private Video() { }

            public sealed class Media
            {
                private Media() { }

                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }
    }
}
