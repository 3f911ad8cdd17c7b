// Stands in for the Resource.designer.cs that Xamarin.Android generates from Resources/ at build
// time: written by hand, since there is no Android build here. Each constant names one file under
// Resources/ (layout/, menu/, drawable/, xml/), one string or string-array in values/, or one
// "@+id/" of the layouts and menus. Values follow aapt's scheme: 0x7F, a type byte, an entry index.
// The Android stand-in finds this class through the assembly attribute below.

[assembly: global::Android.Runtime.ResourceDesignerAttribute("SylaNia.Resource", IsApplication=true)]

namespace SylaNia
{
	public partial class Resource
	{
		public partial class Array
		{
			public const int AEditUserMenu = 0x7F060000;
			public const int AMediaTypes = 0x7F060001;
			public const int BasicNames = 0x7F060002;
			public const int BasicTags = 0x7F060003;
			public const int ConfigureCardsMenuCards = 0x7F060004;
			public const int ConfigureCategoriesMenuCategories = 0x7F060005;
			public const int ConfigureTagsMenuTags = 0x7F060006;
			public const int ConnectionsContextMenu = 0x7F060007;
			public const int LanguageCodes = 0x7F060008;
			public const int Languages = 0x7F060009;
			public const int TutorialNames = 0x7F06000A;
			public const int card_list_context_menu = 0x7F06000B;
			public const int collection_context_menu = 0x7F06000C;
			public const int history_events_filters = 0x7F06000D;
		}

		public partial class Drawable
		{
			public const int DeviceStatusDot = 0x7F020000;
			public const int File = 0x7F020001;
			public const int Folder = 0x7F020002;
			public const int NfcWaves = 0x7F020003;
			public const int NfcWaves0 = 0x7F020004;
			public const int NfcWaves1 = 0x7F020005;
			public const int NfcWaves2 = 0x7F020006;
			public const int NoImageCategory = 0x7F020007;
			public const int NoImageItem = 0x7F020008;
			public const int NoPicture = 0x7F020009;
			public const int No_image = 0x7F02000A;
			public const int PowerConnectionOff = 0x7F02000B;
			public const int PowerConnectionOn = 0x7F02000C;
			public const int Stamp = 0x7F02000D;
			public const int StartButton = 0x7F02000E;
			public const int StartButton0 = 0x7F02000F;
			public const int StartButton1 = 0x7F020010;
			public const int ic_notification = 0x7F020011;
		}

		public partial class Id
		{
			public const int Add = 0x7F080000;
			public const int AddMnu = 0x7F080001;
			public const int Bookmarks = 0x7F080002;
			public const int CardImage = 0x7F080003;
			public const int CardMessage = 0x7F080004;
			public const int CardName = 0x7F080005;
			public const int Cards = 0x7F080006;
			public const int Categories = 0x7F080007;
			public const int CheckRegisteredUsersMnu = 0x7F080008;
			public const int Collections = 0x7F080009;
			public const int Config = 0x7F08000A;
			public const int ConfigureCardsMenu_AddCard = 0x7F08000B;
			public const int ConfigureCategoriesMenu_AddCategory = 0x7F08000C;
			public const int ConfigureTagsMenu_BindTag = 0x7F08000D;
			public const int DSMV = 0x7F08000E;
			public const int Date = 0x7F08000F;
			public const int DateOfBirth = 0x7F080010;
			public const int Delete = 0x7F080011;
			public const int DeviceName = 0x7F080012;
			public const int DeviceStatus = 0x7F080013;
			public const int DeviceStatusColor = 0x7F080014;
			public const int DeviceType = 0x7F080015;
			public const int DevicesList = 0x7F080016;
			public const int Edit = 0x7F080017;
			public const int EditCategoryMenu_Copy = 0x7F080018;
			public const int EditCategoryMenu_Delete = 0x7F080019;
			public const int EditCategoryMenu_Modify = 0x7F08001A;
			public const int EditMyCollection = 0x7F08001B;
			public const int EventType = 0x7F08001C;
			public const int FCollection_Cards = 0x7F08001D;
			public const int FCollection_Categories = 0x7F08001E;
			public const int FCollection_Name = 0x7F08001F;
			public const int FCollection_Tags = 0x7F080020;
			public const int FCredits_AppTitle = 0x7F080021;
			public const int FCredits_AppVersion = 0x7F080022;
			public const int FCredits_SciInfo = 0x7F080023;
			public const int FEditCategory_AssociateCards = 0x7F080024;
			public const int FEditCategory_AssociatedCards = 0x7F080025;
			public const int FEditCategory_LayoutMain = 0x7F080026;
			public const int FEditCategory_Name = 0x7F080027;
			public const int FEditCategory_Save = 0x7F080028;
			public const int FEditCategory_SelectImage = 0x7F080029;
			public const int FSciInfo_Text = 0x7F08002A;
			public const int FileListFragment = 0x7F08002B;
			public const int FilterButton = 0x7F08002C;
			public const int FrChooseCategory_CategoryImage = 0x7F08002D;
			public const int FrChooseCategory_CategoryName = 0x7F08002E;
			public const int FrConfigureCards_Cards = 0x7F08002F;
			public const int FrConfigureCategories_Categories = 0x7F080030;
			public const int FrConfigureTags_Tags = 0x7F080031;
			public const int History = 0x7F080032;
			public const int ICD = 0x7F080033;
			public const int ICF = 0x7F080034;
			public const int Layout_Cancel = 0x7F080035;
			public const int Layout_Close = 0x7F080036;
			public const int Layout_FinalIcon = 0x7F080037;
			public const int Layout_FinalMessage = 0x7F080038;
			public const int Layout_FinalPart = 0x7F080039;
			public const int Layout_Operation = 0x7F08003A;
			public const int Layout_Progress = 0x7F08003B;
			public const int Layout_Speed = 0x7F08003C;
			public const int Layout_totalOperation = 0x7F08003D;
			public const int Layout_totalProgress = 0x7F08003E;
			public const int List_Filename = 0x7F08003F;
			public const int List_Icon = 0x7F080040;
			public const int MainLayout = 0x7F080041;
			public const int Message = 0x7F080042;
			public const int Name = 0x7F080043;
			public const int NewString = 0x7F080044;
			public const int RowCard_CardMessage = 0x7F080045;
			public const int RowTag_CardName = 0x7F080046;
			public const int RowTag_SourceType = 0x7F080047;
			public const int Save = 0x7F080048;
			public const int SelectDate = 0x7F080049;
			public const int SelectFromBookmark = 0x7F08004A;
			public const int SelectFromDate = 0x7F08004B;
			public const int SelectToBookmark = 0x7F08004C;
			public const int SelectToDate = 0x7F08004D;
			public const int SwitchConnectionsMnu = 0x7F08004E;
			public const int Use = 0x7F08004F;
			public const int button_Associate = 0x7F080050;
			public const int button_Bind = 0x7F080051;
			public const int button_Image = 0x7F080052;
			public const int button_Save = 0x7F080053;
			public const int button_SelectMedia = 0x7F080054;
			public const int cbDate = 0x7F080055;
			public const int cbDescription = 0x7F080056;
			public const int cbSave = 0x7F080057;
			public const int cbSelectDate = 0x7F080058;
			public const int check_MediaFrom = 0x7F080059;
			public const int check_MediaTo = 0x7F08005A;
			public const int chooseCard_choose = 0x7F08005B;
			public const int chooseCard_pager = 0x7F08005C;
			public const int chooseCategory_choose = 0x7F08005D;
			public const int chooseCategory_pager = 0x7F08005E;
			public const int configure_pager = 0x7F08005F;
			public const int image_Card = 0x7F080060;
			public const int layoutMain = 0x7F080061;
			public const int list_Cards = 0x7F080062;
			public const int list_TagSources = 0x7F080063;
			public const int list_Users = 0x7F080064;
			public const int main_image_nfc = 0x7F080065;
			public const int main_start = 0x7F080066;
			public const int main_user = 0x7F080067;
			public const int main_user_choose = 0x7F080068;
			public const int menu_Delete = 0x7F080069;
			public const int menu_Edit = 0x7F08006A;
			public const int menu_New = 0x7F08006B;
			public const int menu_SetAsCurrent = 0x7F08006C;
			public const int menu_choosecard_list = 0x7F08006D;
			public const int menu_main_collections = 0x7F08006E;
			public const int menu_main_connections = 0x7F08006F;
			public const int menu_main_connections_devices = 0x7F080070;
			public const int menu_main_connections_gateways = 0x7F080071;
			public const int menu_main_credits = 0x7F080072;
			public const int menu_main_history = 0x7F080073;
			public const int menu_main_preferences = 0x7F080074;
			public const int menu_main_users = 0x7F080075;
			public const int pager = 0x7F080076;
			public const int premium99 = 0x7F080077;
			public const int premium_message = 0x7F080078;
			public const int premium_month = 0x7F080079;
			public const int text_AssociatedCategories = 0x7F08007A;
			public const int text_Media = 0x7F08007B;
			public const int text_MediaFrom = 0x7F08007C;
			public const int text_MediaRate = 0x7F08007D;
			public const int text_MediaTo = 0x7F08007E;
			public const int text_Message = 0x7F08007F;
			public const int text_Name = 0x7F080080;
			public const int text_TagCode = 0x7F080081;
		}

		public partial class Layout
		{
			public const int CChooseCard = 0x7F030000;
			public const int CardListItem = 0x7F030001;
			public const int CollectionListItem = 0x7F030002;
			public const int ConnectionsLayout = 0x7F030003;
			public const int ConnectionsPager = 0x7F030004;
			public const int DeviceRow = 0x7F030005;
			public const int EditBookmarkLayout = 0x7F030006;
			public const int FCredits = 0x7F030007;
			public const int FEditCategory = 0x7F030008;
			public const int FileListItem = 0x7F030009;
			public const int FileListLayout = 0x7F03000A;
			public const int FrChooseCategory = 0x7F03000B;
			public const int FrConfigureCards = 0x7F03000C;
			public const int FrConfigureCategories = 0x7F03000D;
			public const int FrConfigureTags = 0x7F03000E;
			public const int HistoryListItem = 0x7F03000F;
			public const int LBindTag = 0x7F030010;
			public const int LEditCard = 0x7F030011;
			public const int LLine = 0x7F030012;
			public const int LPreviewCard = 0x7F030013;
			public const int LUsers = 0x7F030014;
			public const int RowCard = 0x7F030015;
			public const int RowCategory = 0x7F030016;
			public const int RowTag = 0x7F030017;
			public const int Sharing = 0x7F030018;
			public const int VBookmarks = 0x7F030019;
			public const int VChooseCardList = 0x7F03001A;
			public const int VChooseCategoryList = 0x7F03001B;
			public const int VCollection = 0x7F03001C;
			public const int VCollections = 0x7F03001D;
			public const int VEditUser = 0x7F03001E;
			public const int VHistory = 0x7F03001F;
			public const int VPremium = 0x7F030020;
			public const int VSciInfo = 0x7F030021;
			public const int chooseCard = 0x7F030022;
			public const int chooseCategory = 0x7F030023;
			public const int configure = 0x7F030024;
			public const int main = 0x7F030025;
		}

		public partial class Menu
		{
			public const int ConnectionsMenu = 0x7F050000;
			public const int MChooseCardList = 0x7F050001;
			public const int MEdit = 0x7F050002;
			public const int MEditCurrent = 0x7F050003;
			public const int MEditUser = 0x7F050004;
			public const int MHistory = 0x7F050005;
			public const int MPreferences = 0x7F050006;
			public const int _FCredits = 0x7F050007;
			public const int _FEditCategory = 0x7F050008;
			public const int _FrConfigureCards = 0x7F050009;
			public const int _FrConfigureCategories = 0x7F05000A;
			public const int MCommon = 0x7F05000B;
			public const int _FrConfigureTags = 0x7F05000C;
			public const int menu_choosecard = 0x7F05000D;
			public const int menu_configure = 0x7F05000E;
			public const int menu_main = 0x7F05000F;
		}

		public partial class String
		{
			public const int PayPremium = 0x7F070000;
			public const int PremiumIsRequired = 0x7F070001;
			public const int app_name = 0x7F070002;
			public const int pick_a_bookmark = 0x7F070003;
			public const int pick_an_event = 0x7F070004;
			public const int select_device = 0x7F070005;
		}

		public partial class Xml
		{
			public const int UserPreferences = 0x7F040000;
		}
	}
}
