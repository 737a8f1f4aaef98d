namespace VelreBex.Resx {
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class AppResources {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        internal AppResources() {
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("VelreBex.Resx.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string About_FormerTeamMembers {
            get {
                return ResourceManager.GetString("About_FormerTeamMembers", resourceCulture);
            }
        }
        
        public static string About_PageTitle {
            get {
                return ResourceManager.GetString("About_PageTitle", resourceCulture);
            }
        }
        
        public static string About_TeamMembers {
            get {
                return ResourceManager.GetString("About_TeamMembers", resourceCulture);
            }
        }
        
        public static string Account_AuthenticateMyAccount {
            get {
                return ResourceManager.GetString("Account_AuthenticateMyAccount", resourceCulture);
            }
        }
        
        public static string Account_AuthenticationMethod {
            get {
                return ResourceManager.GetString("Account_AuthenticationMethod", resourceCulture);
            }
        }
        
        public static string Account_AutoValidation_Cancel {
            get {
                return ResourceManager.GetString("Account_AutoValidation_Cancel", resourceCulture);
            }
        }
        
        public static string Account_AutoValidation_Confirm_Disable {
            get {
                return ResourceManager.GetString("Account_AutoValidation_Confirm_Disable", resourceCulture);
            }
        }
        
        public static string Account_AutoValidation_Confirm_Enable {
            get {
                return ResourceManager.GetString("Account_AutoValidation_Confirm_Enable", resourceCulture);
            }
        }
        
        public static string Account_AutoValidation_Disable_Message {
            get {
                return ResourceManager.GetString("Account_AutoValidation_Disable_Message", resourceCulture);
            }
        }
        
        public static string Account_AutoValidation_Enable_Message {
            get {
                return ResourceManager.GetString("Account_AutoValidation_Enable_Message", resourceCulture);
            }
        }
        
        public static string Account_AutoValidation_Title {
            get {
                return ResourceManager.GetString("Account_AutoValidation_Title", resourceCulture);
            }
        }
        
        public static string Account_BarButtonTitle_Cancel {
            get {
                return ResourceManager.GetString("Account_BarButtonTitle_Cancel", resourceCulture);
            }
        }
        
        public static string Account_BarButtonTitle_Save {
            get {
                return ResourceManager.GetString("Account_BarButtonTitle_Save", resourceCulture);
            }
        }
        
        public static string Account_ConfirmToContinue {
            get {
                return ResourceManager.GetString("Account_ConfirmToContinue", resourceCulture);
            }
        }
        
        public static string Account_Delete {
            get {
                return ResourceManager.GetString("Account_Delete", resourceCulture);
            }
        }
        
        public static string Account_Delete_Cancel {
            get {
                return ResourceManager.GetString("Account_Delete_Cancel", resourceCulture);
            }
        }
        
        public static string Account_Delete_Delete {
            get {
                return ResourceManager.GetString("Account_Delete_Delete", resourceCulture);
            }
        }
        
        public static string Account_Delete_Message {
            get {
                return ResourceManager.GetString("Account_Delete_Message", resourceCulture);
            }
        }
        
        public static string Account_Delete_Title {
            get {
                return ResourceManager.GetString("Account_Delete_Title", resourceCulture);
            }
        }
        
        public static string Account_Edit {
            get {
                return ResourceManager.GetString("Account_Edit", resourceCulture);
            }
        }
        
        public static string Account_ErrorMessage_InvalidUrlError {
            get {
                return ResourceManager.GetString("Account_ErrorMessage_InvalidUrlError", resourceCulture);
            }
        }
        
        public static string Account_ErrorMessage_ZalvonixCloudUrl_NoTLS {
            get {
                return ResourceManager.GetString("Account_ErrorMessage_ZalvonixCloudUrl_NoTLS", resourceCulture);
            }
        }
        
        public static string Account_ErrorMessage_ServerNameTaken {
            get {
                return ResourceManager.GetString("Account_ErrorMessage_ServerNameTaken", resourceCulture);
            }
        }
        
        public static string Account_ErrorMessage_ServerNotReachable {
            get {
                return ResourceManager.GetString("Account_ErrorMessage_ServerNotReachable", resourceCulture);
            }
        }
        
        public static string Account_ErrorMessage_SSONotSupport {
            get {
                return ResourceManager.GetString("Account_ErrorMessage_SSONotSupport", resourceCulture);
            }
        }
        
        public static string Account_ErrorTitle_CredentialsNotVerified {
            get {
                return ResourceManager.GetString("Account_ErrorTitle_CredentialsNotVerified", resourceCulture);
            }
        }
        
        public static string Account_ErrorTitle_NullValidation {
            get {
                return ResourceManager.GetString("Account_ErrorTitle_NullValidation", resourceCulture);
            }
        }
        
        public static string Account_ErrorTitle_ServerNotReachable {
            get {
                return ResourceManager.GetString("Account_ErrorTitle_ServerNotReachable", resourceCulture);
            }
        }
        
        public static string Account_ErrorTitle_ServerNotVerified {
            get {
                return ResourceManager.GetString("Account_ErrorTitle_ServerNotVerified", resourceCulture);
            }
        }
        
        public static string Account_ErrorTitle_SSONotSupport {
            get {
                return ResourceManager.GetString("Account_ErrorTitle_SSONotSupport", resourceCulture);
            }
        }
        
        public static string Account_ErrorTitle_SSONotVerified {
            get {
                return ResourceManager.GetString("Account_ErrorTitle_SSONotVerified", resourceCulture);
            }
        }
        
        public static string Account_ErrorTitle_Validation {
            get {
                return ResourceManager.GetString("Account_ErrorTitle_Validation", resourceCulture);
            }
        }
        
        public static string Account_Invalid_Continue {
            get {
                return ResourceManager.GetString("Account_Invalid_Continue", resourceCulture);
            }
        }
        
        public static string Account_Name {
            get {
                return ResourceManager.GetString("Account_Name", resourceCulture);
            }
        }
        
        public static string Account_PageTitle_EditAccount {
            get {
                return ResourceManager.GetString("Account_PageTitle_EditAccount", resourceCulture);
            }
        }
        
        public static string Account_PageTitle_NewAccount {
            get {
                return ResourceManager.GetString("Account_PageTitle_NewAccount", resourceCulture);
            }
        }
        
        public static string Account_Password {
            get {
                return ResourceManager.GetString("Account_Password", resourceCulture);
            }
        }
        
        public static string Account_Required {
            get {
                return ResourceManager.GetString("Account_Required", resourceCulture);
            }
        }
        
        public static string Account_SectionFooter_Server {
            get {
                return ResourceManager.GetString("Account_SectionFooter_Server", resourceCulture);
            }
        }
        
        public static string Account_SectionTitle_Authentication {
            get {
                return ResourceManager.GetString("Account_SectionTitle_Authentication", resourceCulture);
            }
        }
        
        public static string Account_SectionTitle_Security {
            get {
                return ResourceManager.GetString("Account_SectionTitle_Security", resourceCulture);
            }
        }
        
        public static string Account_SectionTitle_Server {
            get {
                return ResourceManager.GetString("Account_SectionTitle_Server", resourceCulture);
            }
        }
        
        public static string Account_SectionTitle_SSOAuth {
            get {
                return ResourceManager.GetString("Account_SectionTitle_SSOAuth", resourceCulture);
            }
        }
        
        public static string Account_SignIn_CorporateLogin {
            get {
                return ResourceManager.GetString("Account_SignIn_CorporateLogin", resourceCulture);
            }
        }
        
        public static string Account_SignIn_UserNamePassword {
            get {
                return ResourceManager.GetString("Account_SignIn_UserNamePassword", resourceCulture);
            }
        }
        
        public static string Account_URL {
            get {
                return ResourceManager.GetString("Account_URL", resourceCulture);
            }
        }
        
        public static string Account_Username {
            get {
                return ResourceManager.GetString("Account_Username", resourceCulture);
            }
        }
        
        public static string ActionMenu_AddFav {
            get {
                return ResourceManager.GetString("ActionMenu_AddFav", resourceCulture);
            }
        }
        
        public static string ActionMenu_Delete {
            get {
                return ResourceManager.GetString("ActionMenu_Delete", resourceCulture);
            }
        }
        
        public static string ActionMenu_Delete_Conformation_Message {
            get {
                return ResourceManager.GetString("ActionMenu_Delete_Conformation_Message", resourceCulture);
            }
        }
        
        public static string ActionMenu_Delete_Conformation_ok {
            get {
                return ResourceManager.GetString("ActionMenu_Delete_Conformation_ok", resourceCulture);
            }
        }
        
        public static string ActionMenu_Delete_Conformation_Title {
            get {
                return ResourceManager.GetString("ActionMenu_Delete_Conformation_Title", resourceCulture);
            }
        }
        
        public static string ActionMenu_Duplicate {
            get {
                return ResourceManager.GetString("ActionMenu_Duplicate", resourceCulture);
            }
        }
        
        public static string ActionMenu_RemoveFav {
            get {
                return ResourceManager.GetString("ActionMenu_RemoveFav", resourceCulture);
            }
        }
        
        public static string ActionMenu_Rename {
            get {
                return ResourceManager.GetString("ActionMenu_Rename", resourceCulture);
            }
        }
        
        public static string ActionMenu_Rename_AlertMessage {
            get {
                return ResourceManager.GetString("ActionMenu_Rename_AlertMessage", resourceCulture);
            }
        }
        
        public static string ActionMenu_Rename_Placeholder {
            get {
                return ResourceManager.GetString("ActionMenu_Rename_Placeholder", resourceCulture);
            }
        }
        
        public static string ActionMenu_Rename_Save {
            get {
                return ResourceManager.GetString("ActionMenu_Rename_Save", resourceCulture);
            }
        }
        
        public static string Adhoc_Creation_Alert_UserRights_Text {
            get {
                return ResourceManager.GetString("Adhoc_Creation_Alert_UserRights_Text", resourceCulture);
            }
        }
        
        public static string Adhoc_Creation_AlertTitle_UserRights {
            get {
                return ResourceManager.GetString("Adhoc_Creation_AlertTitle_UserRights", resourceCulture);
            }
        }
        
        public static string Adhoc_DataChanged_Error {
            get {
                return ResourceManager.GetString("Adhoc_DataChanged_Error", resourceCulture);
            }
        }
        
        public static string Adhoc_DataChanged_NetworkError {
            get {
                return ResourceManager.GetString("Adhoc_DataChanged_NetworkError", resourceCulture);
            }
        }
        
        public static string Adhoc_DimensionSet_ColRowError {
            get {
                return ResourceManager.GetString("Adhoc_DimensionSet_ColRowError", resourceCulture);
            }
        }
        
        public static string Adhoc_SwappingAxises_Error {
            get {
                return ResourceManager.GetString("Adhoc_SwappingAxises_Error", resourceCulture);
            }
        }
        
        public static string Adhoc_Tab_Bar {
            get {
                return ResourceManager.GetString("Adhoc_Tab_Bar", resourceCulture);
            }
        }
        
        public static string Adhoc_Tab_Grid {
            get {
                return ResourceManager.GetString("Adhoc_Tab_Grid", resourceCulture);
            }
        }
        
        public static string Adhoc_Tab_Line {
            get {
                return ResourceManager.GetString("Adhoc_Tab_Line", resourceCulture);
            }
        }
        
        public static string Adhoc_Tab_Map {
            get {
                return ResourceManager.GetString("Adhoc_Tab_Map", resourceCulture);
            }
        }
        
        public static string Adhoc_Tab_Pie {
            get {
                return ResourceManager.GetString("Adhoc_Tab_Pie", resourceCulture);
            }
        }
        
        public static string Adhoc_Updating {
            get {
                return ResourceManager.GetString("Adhoc_Updating", resourceCulture);
            }
        }
        
        public static string AnalyticsPermisson_Allow {
            get {
                return ResourceManager.GetString("AnalyticsPermisson_Allow", resourceCulture);
            }
        }
        
        public static string AnalyticsPermisson_DontAllow {
            get {
                return ResourceManager.GetString("AnalyticsPermisson_DontAllow", resourceCulture);
            }
        }
        
        public static string AnalyticsPermisson_Message {
            get {
                return ResourceManager.GetString("AnalyticsPermisson_Message", resourceCulture);
            }
        }
        
        public static string AnalyticsPermisson_Title {
            get {
                return ResourceManager.GetString("AnalyticsPermisson_Title", resourceCulture);
            }
        }
        
        public static string Cloud_Trail_Account_Name {
            get {
                return ResourceManager.GetString("Cloud_Trail_Account_Name", resourceCulture);
            }
        }
        
        public static string DetailAdHoc_PageTitle_Cube {
            get {
                return ResourceManager.GetString("DetailAdHoc_PageTitle_Cube", resourceCulture);
            }
        }
        
        public static string DetailAdHoc_PageTitle_Database {
            get {
                return ResourceManager.GetString("DetailAdHoc_PageTitle_Database", resourceCulture);
            }
        }
        
        public static string DimensionSet_BarButtonTitle_Cancel {
            get {
                return ResourceManager.GetString("DimensionSet_BarButtonTitle_Cancel", resourceCulture);
            }
        }
        
        public static string DimensionSet_BarButtonTitle_Done {
            get {
                return ResourceManager.GetString("DimensionSet_BarButtonTitle_Done", resourceCulture);
            }
        }
        
        public static string DimensionSet_PageTitle_AddColumn {
            get {
                return ResourceManager.GetString("DimensionSet_PageTitle_AddColumn", resourceCulture);
            }
        }
        
        public static string DimensionSet_PageTitle_AddRow {
            get {
                return ResourceManager.GetString("DimensionSet_PageTitle_AddRow", resourceCulture);
            }
        }
        
        public static string DimensionSet_PageTitle_Filter {
            get {
                return ResourceManager.GetString("DimensionSet_PageTitle_Filter", resourceCulture);
            }
        }
        
        public static string DimensionSet_SectionTitle_Column {
            get {
                return ResourceManager.GetString("DimensionSet_SectionTitle_Column", resourceCulture);
            }
        }
        
        public static string DimensionSet_SectionTitle_Dimensions {
            get {
                return ResourceManager.GetString("DimensionSet_SectionTitle_Dimensions", resourceCulture);
            }
        }
        
        public static string DimensionSet_SectionTitle_POV {
            get {
                return ResourceManager.GetString("DimensionSet_SectionTitle_POV", resourceCulture);
            }
        }
        
        public static string DimensionSet_SectionTitle_Row {
            get {
                return ResourceManager.GetString("DimensionSet_SectionTitle_Row", resourceCulture);
            }
        }
        
        public static string Document_LoadingError {
            get {
                return ResourceManager.GetString("Document_LoadingError", resourceCulture);
            }
        }
        
        public static string Document_LoadingError_Title {
            get {
                return ResourceManager.GetString("Document_LoadingError_Title", resourceCulture);
            }
        }
        
        public static string Edit_Stored_View_WriteAccess {
            get {
                return ResourceManager.GetString("Edit_Stored_View_WriteAccess", resourceCulture);
            }
        }
        
        public static string EditAdHoc_AddColoumn {
            get {
                return ResourceManager.GetString("EditAdHoc_AddColoumn", resourceCulture);
            }
        }
        
        public static string EditAdHoc_AddRow {
            get {
                return ResourceManager.GetString("EditAdHoc_AddRow", resourceCulture);
            }
        }
        
        public static string EditAdhoc_BarButtonTitle_Cancel {
            get {
                return ResourceManager.GetString("EditAdhoc_BarButtonTitle_Cancel", resourceCulture);
            }
        }
        
        public static string EditAdHoc_BarButtonTitle_Create {
            get {
                return ResourceManager.GetString("EditAdHoc_BarButtonTitle_Create", resourceCulture);
            }
        }
        
        public static string EditAdHoc_BarButtonTitle_Save {
            get {
                return ResourceManager.GetString("EditAdHoc_BarButtonTitle_Save", resourceCulture);
            }
        }
        
        public static string EditAdHoc_Create_StoredView {
            get {
                return ResourceManager.GetString("EditAdHoc_Create_StoredView", resourceCulture);
            }
        }
        
        public static string EditAdHoc_Cube {
            get {
                return ResourceManager.GetString("EditAdHoc_Cube", resourceCulture);
            }
        }
        
        public static string EditAdHoc_Database {
            get {
                return ResourceManager.GetString("EditAdHoc_Database", resourceCulture);
            }
        }
        
        public static string EditAdHoc_PageTitle_Edit {
            get {
                return ResourceManager.GetString("EditAdHoc_PageTitle_Edit", resourceCulture);
            }
        }
        
        public static string EditAdHoc_PageTitle_New {
            get {
                return ResourceManager.GetString("EditAdHoc_PageTitle_New", resourceCulture);
            }
        }
        
        public static string EditAdHoc_SectionTitle_Coloumn {
            get {
                return ResourceManager.GetString("EditAdHoc_SectionTitle_Coloumn", resourceCulture);
            }
        }
        
        public static string EditAdHoc_SectionTitle_Database {
            get {
                return ResourceManager.GetString("EditAdHoc_SectionTitle_Database", resourceCulture);
            }
        }
        
        public static string EditAdHoc_SectionTitle_FromStoredViews {
            get {
                return ResourceManager.GetString("EditAdHoc_SectionTitle_FromStoredViews", resourceCulture);
            }
        }
        
        public static string EditAdHoc_SectionTitle_Row {
            get {
                return ResourceManager.GetString("EditAdHoc_SectionTitle_Row", resourceCulture);
            }
        }
        
        public static string EditAdHoc_SectionTitle_StoredViews {
            get {
                return ResourceManager.GetString("EditAdHoc_SectionTitle_StoredViews", resourceCulture);
            }
        }
        
        public static string EditAdHoc_Template {
            get {
                return ResourceManager.GetString("EditAdHoc_Template", resourceCulture);
            }
        }
        
        public static string EditAdHoc_Title {
            get {
                return ResourceManager.GetString("EditAdHoc_Title", resourceCulture);
            }
        }
        
        public static string EditAdHoc_Title_Placeholder {
            get {
                return ResourceManager.GetString("EditAdHoc_Title_Placeholder", resourceCulture);
            }
        }
        
        public static string EditAdHoc_Update_StoredView {
            get {
                return ResourceManager.GetString("EditAdHoc_Update_StoredView", resourceCulture);
            }
        }
        
        public static string EditAdHoc_ZeroSuppression {
            get {
                return ResourceManager.GetString("EditAdHoc_ZeroSuppression", resourceCulture);
            }
        }
        
        public static string EditStoredView_Description {
            get {
                return ResourceManager.GetString("EditStoredView_Description", resourceCulture);
            }
        }
        
        public static string EditStoredView_Description_Placeholder {
            get {
                return ResourceManager.GetString("EditStoredView_Description_Placeholder", resourceCulture);
            }
        }
        
        public static string EditStoredView_PageTitle_Edit {
            get {
                return ResourceManager.GetString("EditStoredView_PageTitle_Edit", resourceCulture);
            }
        }
        
        public static string EditStoredView_PageTitle_New {
            get {
                return ResourceManager.GetString("EditStoredView_PageTitle_New", resourceCulture);
            }
        }
        
        public static string EditStoredView_Title_Placeholder {
            get {
                return ResourceManager.GetString("EditStoredView_Title_Placeholder", resourceCulture);
            }
        }
        
        public static string Error_ItemsLoading_Failed_LoginError {
            get {
                return ResourceManager.GetString("Error_ItemsLoading_Failed_LoginError", resourceCulture);
            }
        }
        
        public static string Error_ItemsLoading_Failed_RequestError {
            get {
                return ResourceManager.GetString("Error_ItemsLoading_Failed_RequestError", resourceCulture);
            }
        }
        
        public static string Error_ItemsLoading_Failed_Title {
            get {
                return ResourceManager.GetString("Error_ItemsLoading_Failed_Title", resourceCulture);
            }
        }
        
        public static string Error_ItemsLoading_FromCacheError {
            get {
                return ResourceManager.GetString("Error_ItemsLoading_FromCacheError", resourceCulture);
            }
        }
        
        public static string Filter_AllItems {
            get {
                return ResourceManager.GetString("Filter_AllItems", resourceCulture);
            }
        }
        
        public static string Filter_Favorites {
            get {
                return ResourceManager.GetString("Filter_Favorites", resourceCulture);
            }
        }
        
        public static string Filter_History {
            get {
                return ResourceManager.GetString("Filter_History", resourceCulture);
            }
        }
        
        public static string Group_Hierarchy_Title {
            get {
                return ResourceManager.GetString("Group_Hierarchy_Title", resourceCulture);
            }
        }
        
        public static string GroupHierarchySelection_Group {
            get {
                return ResourceManager.GetString("GroupHierarchySelection_Group", resourceCulture);
            }
        }
        
        public static string GroupHierarchySelection_Hierarchy {
            get {
                return ResourceManager.GetString("GroupHierarchySelection_Hierarchy", resourceCulture);
            }
        }
        
        public static string Item_Duplicate_Error {
            get {
                return ResourceManager.GetString("Item_Duplicate_Error", resourceCulture);
            }
        }
        
        public static string Item_Duplicate_Error_Title {
            get {
                return ResourceManager.GetString("Item_Duplicate_Error_Title", resourceCulture);
            }
        }
        
        public static string Item_Favourite_Error {
            get {
                return ResourceManager.GetString("Item_Favourite_Error", resourceCulture);
            }
        }
        
        public static string Item_Favourite_Error_Title {
            get {
                return ResourceManager.GetString("Item_Favourite_Error_Title", resourceCulture);
            }
        }
        
        public static string Item_Rename_Error {
            get {
                return ResourceManager.GetString("Item_Rename_Error", resourceCulture);
            }
        }
        
        public static string Item_Rename_Error_Title {
            get {
                return ResourceManager.GetString("Item_Rename_Error_Title", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Adhoc_Empty_Button {
            get {
                return ResourceManager.GetString("ItemsGrid_Adhoc_Empty_Button", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Adhoc_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_Adhoc_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Adhoc_Empty_Title {
            get {
                return ResourceManager.GetString("ItemsGrid_Adhoc_Empty_Title", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Documents_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_Documents_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Documents_Empty_Title {
            get {
                return ResourceManager.GetString("ItemsGrid_Documents_Empty_Title", resourceCulture);
            }
        }
        
        public static string ItemsGrid_EmptyMessage {
            get {
                return ResourceManager.GetString("ItemsGrid_EmptyMessage", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Favorites_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_Favorites_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Favorites_Empty_Title {
            get {
                return ResourceManager.GetString("ItemsGrid_Favorites_Empty_Title", resourceCulture);
            }
        }
        
        public static string ItemsGrid_History_Adhoc_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_History_Adhoc_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_History_Documents_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_History_Documents_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_History_Empty_Title {
            get {
                return ResourceManager.GetString("ItemsGrid_History_Empty_Title", resourceCulture);
            }
        }
        
        public static string ItemsGrid_History_Reports_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_History_Reports_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_LoadingMessage {
            get {
                return ResourceManager.GetString("ItemsGrid_LoadingMessage", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Offline_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_Offline_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Offline_Empty_Title {
            get {
                return ResourceManager.GetString("ItemsGrid_Offline_Empty_Title", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Report_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_Report_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Report_Empty_Title {
            get {
                return ResourceManager.GetString("ItemsGrid_Report_Empty_Title", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Report_Filter_Empty_Button {
            get {
                return ResourceManager.GetString("ItemsGrid_Report_Filter_Empty_Button", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Report_Filter_Empty_Text {
            get {
                return ResourceManager.GetString("ItemsGrid_Report_Filter_Empty_Text", resourceCulture);
            }
        }
        
        public static string ItemsGrid_Report_Filter_Empty_Title {
            get {
                return ResourceManager.GetString("ItemsGrid_Report_Filter_Empty_Title", resourceCulture);
            }
        }
        
        public static string LandingPage_AdHocDescription {
            get {
                return ResourceManager.GetString("LandingPage_AdHocDescription", resourceCulture);
            }
        }
        
        public static string LandingPage_Demo {
            get {
                return ResourceManager.GetString("LandingPage_Demo", resourceCulture);
            }
        }
        
        public static string LandingPage_DocumentDescription {
            get {
                return ResourceManager.GetString("LandingPage_DocumentDescription", resourceCulture);
            }
        }
        
        public static string LandingPage_Login {
            get {
                return ResourceManager.GetString("LandingPage_Login", resourceCulture);
            }
        }
        
        public static string LandingPage_LoginExistingAccount {
            get {
                return ResourceManager.GetString("LandingPage_LoginExistingAccount", resourceCulture);
            }
        }
        
        public static string LandingPage_ReportDescription {
            get {
                return ResourceManager.GetString("LandingPage_ReportDescription", resourceCulture);
            }
        }
        
        public static string LandingPage_Title {
            get {
                return ResourceManager.GetString("LandingPage_Title", resourceCulture);
            }
        }
        
        public static string Legacy_Mobile_Backend_Alert_Message {
            get {
                return ResourceManager.GetString("Legacy_Mobile_Backend_Alert_Message", resourceCulture);
            }
        }
        
        public static string Legacy_Mobile_Backend_Alert_Title {
            get {
                return ResourceManager.GetString("Legacy_Mobile_Backend_Alert_Title", resourceCulture);
            }
        }
        
        public static string Log_ErrorMessage_Copy {
            get {
                return ResourceManager.GetString("Log_ErrorMessage_Copy", resourceCulture);
            }
        }
        
        public static string Log_ErrorMessage_PartialCopy {
            get {
                return ResourceManager.GetString("Log_ErrorMessage_PartialCopy", resourceCulture);
            }
        }
        
        public static string Log_ErrorTitle_Copy {
            get {
                return ResourceManager.GetString("Log_ErrorTitle_Copy", resourceCulture);
            }
        }
        
        public static string Login_ButtonLabel_SwitchAccount {
            get {
                return ResourceManager.GetString("Login_ButtonLabel_SwitchAccount", resourceCulture);
            }
        }
        
        public static string Login_EnterPassword {
            get {
                return ResourceManager.GetString("Login_EnterPassword", resourceCulture);
            }
        }
        
        public static string Login_Error_Creds_Message {
            get {
                return ResourceManager.GetString("Login_Error_Creds_Message", resourceCulture);
            }
        }
        
        public static string Login_Error_Creds_Title {
            get {
                return ResourceManager.GetString("Login_Error_Creds_Title", resourceCulture);
            }
        }
        
        public static string Login_Error_Failed_Title {
            get {
                return ResourceManager.GetString("Login_Error_Failed_Title", resourceCulture);
            }
        }
        
        public static string Login_Error_License_Expired {
            get {
                return ResourceManager.GetString("Login_Error_License_Expired", resourceCulture);
            }
        }
        
        public static string Login_Error_License_Message {
            get {
                return ResourceManager.GetString("Login_Error_License_Message", resourceCulture);
            }
        }
        
        public static string Login_Error_License_Title {
            get {
                return ResourceManager.GetString("Login_Error_License_Title", resourceCulture);
            }
        }
        
        public static string Login_Error_NotFound_Message {
            get {
                return ResourceManager.GetString("Login_Error_NotFound_Message", resourceCulture);
            }
        }
        
        public static string Login_Error_NotFound_Title {
            get {
                return ResourceManager.GetString("Login_Error_NotFound_Title", resourceCulture);
            }
        }
        
        public static string Login_Error_Server_Message {
            get {
                return ResourceManager.GetString("Login_Error_Server_Message", resourceCulture);
            }
        }
        
        public static string Login_Error_Server_Title {
            get {
                return ResourceManager.GetString("Login_Error_Server_Title", resourceCulture);
            }
        }
        
        public static string Login_Error_Timeout_Message {
            get {
                return ResourceManager.GetString("Login_Error_Timeout_Message", resourceCulture);
            }
        }
        
        public static string Login_Error_Timeout_Title {
            get {
                return ResourceManager.GetString("Login_Error_Timeout_Title", resourceCulture);
            }
        }
        
        public static string Login_FaceIdAuthentication {
            get {
                return ResourceManager.GetString("Login_FaceIdAuthentication", resourceCulture);
            }
        }
        
        public static string Login_FingerprintAuthentication {
            get {
                return ResourceManager.GetString("Login_FingerprintAuthentication", resourceCulture);
            }
        }
        
        public static string Login_FingerprintAuthenticationNotAvailable {
            get {
                return ResourceManager.GetString("Login_FingerprintAuthenticationNotAvailable", resourceCulture);
            }
        }
        
        public static string Navigation_Failing_Error {
            get {
                return ResourceManager.GetString("Navigation_Failing_Error", resourceCulture);
            }
        }
        
        public static string NewAccount_Cancel {
            get {
                return ResourceManager.GetString("NewAccount_Cancel", resourceCulture);
            }
        }
        
        public static string NewAccount_Create {
            get {
                return ResourceManager.GetString("NewAccount_Create", resourceCulture);
            }
        }
        
        public static string ReportSelector_Picker_Title {
            get {
                return ResourceManager.GetString("ReportSelector_Picker_Title", resourceCulture);
            }
        }
        
        public static string SAML_Authentication {
            get {
                return ResourceManager.GetString("SAML_Authentication", resourceCulture);
            }
        }
        
        public static string SavingReport_Failed_Error {
            get {
                return ResourceManager.GetString("SavingReport_Failed_Error", resourceCulture);
            }
        }
        
        public static string SavingReport_Failed_Error_Title {
            get {
                return ResourceManager.GetString("SavingReport_Failed_Error_Title", resourceCulture);
            }
        }
        
        public static string SearchPlaceholder {
            get {
                return ResourceManager.GetString("SearchPlaceholder", resourceCulture);
            }
        }
        
        public static string Settings_About {
            get {
                return ResourceManager.GetString("Settings_About", resourceCulture);
            }
        }
        
        public static string Settings_About_SectionTitle {
            get {
                return ResourceManager.GetString("Settings_About_SectionTitle", resourceCulture);
            }
        }
        
        public static string Settings_Account_SectionTitle {
            get {
                return ResourceManager.GetString("Settings_Account_SectionTitle", resourceCulture);
            }
        }
        
        public static string Settings_Acknowledgements {
            get {
                return ResourceManager.GetString("Settings_Acknowledgements", resourceCulture);
            }
        }
        
        public static string Settings_Ad_hoc_Repots_SectionTitle {
            get {
                return ResourceManager.GetString("Settings_Ad-hoc_Repots_SectionTitle", resourceCulture);
            }
        }
        
        public static string Settings_AppVersion {
            get {
                return ResourceManager.GetString("Settings_AppVersion", resourceCulture);
            }
        }
        
        public static string Settings_AutoLogin {
            get {
                return ResourceManager.GetString("Settings_AutoLogin", resourceCulture);
            }
        }
        
        public static string Settings_BackendVersion {
            get {
                return ResourceManager.GetString("Settings_BackendVersion", resourceCulture);
            }
        }
        
        public static string Settings_BarButtonTitle_Done {
            get {
                return ResourceManager.GetString("Settings_BarButtonTitle_Done", resourceCulture);
            }
        }
        
        public static string Settings_Cache_SectionTitle {
            get {
                return ResourceManager.GetString("Settings_Cache_SectionTitle", resourceCulture);
            }
        }
        
        public static string Settings_ClearCache {
            get {
                return ResourceManager.GetString("Settings_ClearCache", resourceCulture);
            }
        }
        
        public static string Settings_EnableOfflineMode {
            get {
                return ResourceManager.GetString("Settings_EnableOfflineMode", resourceCulture);
            }
        }
        
        public static string Settings_FilterByDevice {
            get {
                return ResourceManager.GetString("Settings_FilterByDevice", resourceCulture);
            }
        }
        
        public static string Settings_KnowledgeBase {
            get {
                return ResourceManager.GetString("Settings_KnowledgeBase", resourceCulture);
            }
        }
        
        public static string Settings_LoadWith_PredefinedOrientation {
            get {
                return ResourceManager.GetString("Settings_LoadWith_PredefinedOrientation", resourceCulture);
            }
        }
        
        public static string Settings_PageTitle {
            get {
                return ResourceManager.GetString("Settings_PageTitle", resourceCulture);
            }
        }
        
        public static string Settings_Report_SectionTitle {
            get {
                return ResourceManager.GetString("Settings_Report_SectionTitle", resourceCulture);
            }
        }
        
        public static string Settings_ReportGroup {
            get {
                return ResourceManager.GetString("Settings_ReportGroup", resourceCulture);
            }
        }
        
        public static string Settings_Security_FaceID {
            get {
                return ResourceManager.GetString("Settings_Security_FaceID", resourceCulture);
            }
        }
        
        public static string Settings_Security_NoSecurity {
            get {
                return ResourceManager.GetString("Settings_Security_NoSecurity", resourceCulture);
            }
        }
        
        public static string Settings_Security_Password {
            get {
                return ResourceManager.GetString("Settings_Security_Password", resourceCulture);
            }
        }
        
        public static string Settings_Security_SectionTitle {
            get {
                return ResourceManager.GetString("Settings_Security_SectionTitle", resourceCulture);
            }
        }
        
        public static string Settings_Security_TouchID {
            get {
                return ResourceManager.GetString("Settings_Security_TouchID", resourceCulture);
            }
        }
        
        public static string Settings_SecurityDescription_FaceID {
            get {
                return ResourceManager.GetString("Settings_SecurityDescription_FaceID", resourceCulture);
            }
        }
        
        public static string Settings_SecurityDescription_NoSecurity {
            get {
                return ResourceManager.GetString("Settings_SecurityDescription_NoSecurity", resourceCulture);
            }
        }
        
        public static string Settings_SecurityDescription_Password {
            get {
                return ResourceManager.GetString("Settings_SecurityDescription_Password", resourceCulture);
            }
        }
        
        public static string Settings_SecurityDescription_TouchID {
            get {
                return ResourceManager.GetString("Settings_SecurityDescription_TouchID", resourceCulture);
            }
        }
        
        public static string StoredView_PageTitle {
            get {
                return ResourceManager.GetString("StoredView_PageTitle", resourceCulture);
            }
        }
        
        public static string StoredView_SectionTitle_Global {
            get {
                return ResourceManager.GetString("StoredView_SectionTitle_Global", resourceCulture);
            }
        }
        
        public static string StoredView_SectionTitle_Private {
            get {
                return ResourceManager.GetString("StoredView_SectionTitle_Private", resourceCulture);
            }
        }
        
        public static string Switch_Account_Title {
            get {
                return ResourceManager.GetString("Switch_Account_Title", resourceCulture);
            }
        }
        
        public static string SwitchAccount_ButtonLabel_Cancel {
            get {
                return ResourceManager.GetString("SwitchAccount_ButtonLabel_Cancel", resourceCulture);
            }
        }
        
        public static string SwitchAccount_ButtonLabel_CreateNewAccount {
            get {
                return ResourceManager.GetString("SwitchAccount_ButtonLabel_CreateNewAccount", resourceCulture);
            }
        }
        
        public static string TabItemAdHocReports {
            get {
                return ResourceManager.GetString("TabItemAdHocReports", resourceCulture);
            }
        }
        
        public static string TabItemDocuments {
            get {
                return ResourceManager.GetString("TabItemDocuments", resourceCulture);
            }
        }
        
        public static string TabItemReports {
            get {
                return ResourceManager.GetString("TabItemReports", resourceCulture);
            }
        }
        
        public static string ThirdParty_Packages {
            get {
                return ResourceManager.GetString("ThirdParty_Packages", resourceCulture);
            }
        }
        
        public static string ToolbarItem_Close {
            get {
                return ResourceManager.GetString("ToolbarItem_Close", resourceCulture);
            }
        }
        
        public static string ToolbarItem_Logout {
            get {
                return ResourceManager.GetString("ToolbarItem_Logout", resourceCulture);
            }
        }
        
        public static string UrlSchemeHandler_Failed_To_Open_Error {
            get {
                return ResourceManager.GetString("UrlSchemeHandler_Failed_To_Open_Error", resourceCulture);
            }
        }
    }
}
