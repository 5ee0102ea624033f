namespace TranferManager.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TranferManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AllDoneWarningHibernate {
            get {
                return ResourceManager.GetString("AllDoneWarningHibernate", resourceCulture);
            }
        }
        
        internal static string AllDoneWarningShutdown {
            get {
                return ResourceManager.GetString("AllDoneWarningShutdown", resourceCulture);
            }
        }
        
        internal static string AllDoneWarningSleep {
            get {
                return ResourceManager.GetString("AllDoneWarningSleep", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteLabel {
            get {
                return ResourceManager.GetString("ConfirmDeleteLabel", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteMultipleText {
            get {
                return ResourceManager.GetString("ConfirmDeleteMultipleText", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteText {
            get {
                return ResourceManager.GetString("ConfirmDeleteText", resourceCulture);
            }
        }
        
        internal static string CreditErrBadLogin {
            get {
                return ResourceManager.GetString("CreditErrBadLogin", resourceCulture);
            }
        }
        
        internal static string CreditErrGenException {
            get {
                return ResourceManager.GetString("CreditErrGenException", resourceCulture);
            }
        }
        
        internal static string CreditErrLoginFailed {
            get {
                return ResourceManager.GetString("CreditErrLoginFailed", resourceCulture);
            }
        }
        
        internal static string CreditErrNoLogin {
            get {
                return ResourceManager.GetString("CreditErrNoLogin", resourceCulture);
            }
        }
        
        internal static string DownloadLowCredit {
            get {
                return ResourceManager.GetString("DownloadLowCredit", resourceCulture);
            }
        }
        
        internal static string DownloadNoCredit {
            get {
                return ResourceManager.GetString("DownloadNoCredit", resourceCulture);
            }
        }
        
        internal static string ErrorCannotDetermineFileNameFromUrl {
            get {
                return ResourceManager.GetString("ErrorCannotDetermineFileNameFromUrl", resourceCulture);
            }
        }
        
        internal static string ErrorCannotResumeDownload {
            get {
                return ResourceManager.GetString("ErrorCannotResumeDownload", resourceCulture);
            }
        }
        
        internal static string ErrorCannotResumeUpload {
            get {
                return ResourceManager.GetString("ErrorCannotResumeUpload", resourceCulture);
            }
        }
        
        internal static string ErrorDetailHide {
            get {
                return ResourceManager.GetString("ErrorDetailHide", resourceCulture);
            }
        }
        
        internal static string ErrorDetailShow {
            get {
                return ResourceManager.GetString("ErrorDetailShow", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadDuplicateFile {
            get {
                return ResourceManager.GetString("ErrorDownloadDuplicateFile", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadFileExist {
            get {
                return ResourceManager.GetString("ErrorDownloadFileExist", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadFileExistLabel {
            get {
                return ResourceManager.GetString("ErrorDownloadFileExistLabel", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadNoFiles {
            get {
                return ResourceManager.GetString("ErrorDownloadNoFiles", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadNoFolder {
            get {
                return ResourceManager.GetString("ErrorDownloadNoFolder", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadNoPath {
            get {
                return ResourceManager.GetString("ErrorDownloadNoPath", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadNotCzShareLink {
            get {
                return ResourceManager.GetString("ErrorDownloadNotCzShareLink", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadNoURL {
            get {
                return ResourceManager.GetString("ErrorDownloadNoURL", resourceCulture);
            }
        }
        
        internal static string ErrorLabel {
            get {
                return ResourceManager.GetString("ErrorLabel", resourceCulture);
            }
        }
        
        internal static string ErrorOpenURL {
            get {
                return ResourceManager.GetString("ErrorOpenURL", resourceCulture);
            }
        }
        
        internal static string ErrorSettingsFolderNotFound {
            get {
                return ResourceManager.GetString("ErrorSettingsFolderNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorUploadFileNotFound {
            get {
                return ResourceManager.GetString("ErrorUploadFileNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorUploadNoPath {
            get {
                return ResourceManager.GetString("ErrorUploadNoPath", resourceCulture);
            }
        }
        
        internal static string ErrorUploadNoPaths {
            get {
                return ResourceManager.GetString("ErrorUploadNoPaths", resourceCulture);
            }
        }
        
        internal static string FinishActionClose {
            get {
                return ResourceManager.GetString("FinishActionClose", resourceCulture);
            }
        }
        
        internal static string FinishActionHibernate {
            get {
                return ResourceManager.GetString("FinishActionHibernate", resourceCulture);
            }
        }
        
        internal static string FinishActionNone {
            get {
                return ResourceManager.GetString("FinishActionNone", resourceCulture);
            }
        }
        
        internal static string FinishActionShutdown {
            get {
                return ResourceManager.GetString("FinishActionShutdown", resourceCulture);
            }
        }
        
        internal static string FinishActionSleep {
            get {
                return ResourceManager.GetString("FinishActionSleep", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon Icon1 {
            get {
                object obj = ResourceManager.GetObject("Icon1", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_del2 {
            get {
                object obj = ResourceManager.GetObject("icon48_del2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_delete {
            get {
                object obj = ResourceManager.GetObject("icon48_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_down {
            get {
                object obj = ResourceManager.GetObject("icon48_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_find {
            get {
                object obj = ResourceManager.GetObject("icon48_find", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_minus {
            get {
                object obj = ResourceManager.GetObject("icon48_minus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_pause {
            get {
                object obj = ResourceManager.GetObject("icon48_pause", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_play {
            get {
                object obj = ResourceManager.GetObject("icon48_play", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_plus {
            get {
                object obj = ResourceManager.GetObject("icon48_plus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_plus2 {
            get {
                object obj = ResourceManager.GetObject("icon48_plus2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_set {
            get {
                object obj = ResourceManager.GetObject("icon48_set", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon48_up {
            get {
                object obj = ResourceManager.GetObject("icon48_up", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string InfoTitle {
            get {
                return ResourceManager.GetString("InfoTitle", resourceCulture);
            }
        }
        
        internal static string InitLoadProfiFailed {
            get {
                return ResourceManager.GetString("InitLoadProfiFailed", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap logo {
            get {
                object obj = ResourceManager.GetObject("logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo2 {
            get {
                object obj = ResourceManager.GetObject("logo2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NewDownloadError {
            get {
                return ResourceManager.GetString("NewDownloadError", resourceCulture);
            }
        }
        
        internal static string NotifyDownloadCompletedTitle {
            get {
                return ResourceManager.GetString("NotifyDownloadCompletedTitle", resourceCulture);
            }
        }
        
        internal static string SettingsBadLoginErr {
            get {
                return ResourceManager.GetString("SettingsBadLoginErr", resourceCulture);
            }
        }
        
        internal static string SpeedAverage {
            get {
                return ResourceManager.GetString("SpeedAverage", resourceCulture);
            }
        }
        
        internal static string TotalCount {
            get {
                return ResourceManager.GetString("TotalCount", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap tr_done {
            get {
                object obj = ResourceManager.GetObject("tr_done", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tr_download {
            get {
                object obj = ResourceManager.GetObject("tr_download", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tr_run {
            get {
                object obj = ResourceManager.GetObject("tr_run", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tr_stop {
            get {
                object obj = ResourceManager.GetObject("tr_stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tr_upload {
            get {
                object obj = ResourceManager.GetObject("tr_upload", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string UpdateCompleted {
            get {
                return ResourceManager.GetString("UpdateCompleted", resourceCulture);
            }
        }
        
        internal static string UpdateCompletedLabel {
            get {
                return ResourceManager.GetString("UpdateCompletedLabel", resourceCulture);
            }
        }
        
        internal static string UpdateError {
            get {
                return ResourceManager.GetString("UpdateError", resourceCulture);
            }
        }
        
        internal static string UpdateInstallError {
            get {
                return ResourceManager.GetString("UpdateInstallError", resourceCulture);
            }
        }
        
        internal static string UpdatePartAppFiles {
            get {
                return ResourceManager.GetString("UpdatePartAppFiles", resourceCulture);
            }
        }
        
        internal static string UpdatePartAppManifest {
            get {
                return ResourceManager.GetString("UpdatePartAppManifest", resourceCulture);
            }
        }
        
        internal static string UpdatePartDeployManifest {
            get {
                return ResourceManager.GetString("UpdatePartDeployManifest", resourceCulture);
            }
        }
        
        internal static string UpdateStateChecking {
            get {
                return ResourceManager.GetString("UpdateStateChecking", resourceCulture);
            }
        }
        
        internal static string UpdateStateDownloading {
            get {
                return ResourceManager.GetString("UpdateStateDownloading", resourceCulture);
            }
        }
        
        internal static string UpdateStateDownloadProgress {
            get {
                return ResourceManager.GetString("UpdateStateDownloadProgress", resourceCulture);
            }
        }
        
        internal static string UpdateStateDownloadUpdateProgress {
            get {
                return ResourceManager.GetString("UpdateStateDownloadUpdateProgress", resourceCulture);
            }
        }
        
        internal static string UpdateStateNewVersionAvailable {
            get {
                return ResourceManager.GetString("UpdateStateNewVersionAvailable", resourceCulture);
            }
        }
        
        internal static string UpdateStateNewVersionLabel {
            get {
                return ResourceManager.GetString("UpdateStateNewVersionLabel", resourceCulture);
            }
        }
        
        internal static string UpdateStateNewVersionMandatory {
            get {
                return ResourceManager.GetString("UpdateStateNewVersionMandatory", resourceCulture);
            }
        }
        
        internal static string UploadLinkClose {
            get {
                return ResourceManager.GetString("UploadLinkClose", resourceCulture);
            }
        }
        
        internal static string UploadLinkCopy {
            get {
                return ResourceManager.GetString("UploadLinkCopy", resourceCulture);
            }
        }
        
        internal static string UploadLinkTitle {
            get {
                return ResourceManager.GetString("UploadLinkTitle", resourceCulture);
            }
        }
        
        internal static string WarningLabel {
            get {
                return ResourceManager.GetString("WarningLabel", resourceCulture);
            }
        }
    }
}
