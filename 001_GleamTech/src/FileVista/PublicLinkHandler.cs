/*
 * Serves a public link request. It reads the resource name from the route, the path info or the
 * first query item, parses it into a link id, a URL name and a URL version, and loads the link.
 * The link then goes through status checks in a fixed order: disabled, policy age, own expiry,
 * policy hit limit, own hit limit and password, and a failure transfers to the public link error
 * page. A found folder counts a hit, and a found file counts a hit and is streamed. The static
 * helpers hold the checks and build resource names in the same formats the parser reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using GleamTech.AspNet;
using GleamTech.Cryptography;
using GleamTech.FileSystems;
using GleamTech.Web.UI;
using GleamTech.FileVista.Models;
using GleamTech.IO;
using GleamTech.Security;

namespace GleamTech.FileVista
{
    [HandlerSession(HandlerSessionMode.ReadOnly)]
    public class PublicLinkHandler : Handler
    {
        /// <summary>
        /// Static, so one lock covers all handler instances in the application domain while
        /// CountHit reads and writes the hit count.
        /// </summary>
        private static readonly object _hitCountLock = new object();

        #region Properties

        public HttpContext Context { get; private set; }

        public HttpRequest Request { get; private set; }

        public HttpResponse Response { get; private set; }

        #endregion

        #region Public Methods

        public override void SetContext(IHttpContext context)
        {
            // Runs first so that the base wrappers exist before their underlying System.Web
            // objects are read.
            base.SetContext(context);

            Context = (HttpContext)base.Context.OriginalContext;
            Request = (HttpRequest)base.Request.OriginalRequest;
            Response = (HttpResponse)base.Response.OriginalResponse;
        }

        public override void Execute()
        {
            string resourceName = RoutePathInfo;

            if (resourceName.Length == 0)
            {
                // Example: for a query of "?abc/report&password=x", the resource name is
                // "abc/report".
                resourceName = !string.IsNullOrEmpty(Request.PathInfo)
                    ? Request.PathInfo.TrimStart('/')
                    : Request.Url.Query.TrimStart('?').Split('&')[0];
            }

            if (resourceName == string.Empty)
                Context.Server.Transfer("~/publiclinkerror.aspx?error=linknotfound");

            int publicLinkId;
            string nameForUrl;
            // For "42/report" this yields id 42, name "report" and version 2;
            // GetIdAndNameForUrlFromResourceName describes the other forms.
            int? urlVersion = GetIdAndNameForUrlFromResourceName(resourceName, out publicLinkId, out nameForUrl);

            PublicLinkModel publicLinkModel = ApplicationContext.DataContext.GetPublicLink(publicLinkId, nameForUrl, urlVersion);

            // A hash can be all digits and is then read as an id (URL version 2); when no link has
            // that id and name, it is read as the hash it is.
            if (publicLinkModel == null && urlVersion == 2)
            {
                // The hash is the text before the first slash. A decode is used only when it gives
                // exactly one id, and the link is then looked up with a null version, as for a
                // hashed link.
                int[] ids = ApplicationContext.IdHasher.Decode(resourceName.Substring(0, resourceName.IndexOf('/')));
                if (ids.Length == 1)
                    publicLinkModel = ApplicationContext.DataContext.GetPublicLink(ids[0], nameForUrl, null);
            }

            if (publicLinkModel == null)
            {
                Context.Server.Transfer("~/publiclinkerror.aspx?error=linknotfound");
                return;
            }

            // Each policy check comes before the link's own setting, so a link that breaks both
            // reports the policy error.
            if (publicLinkModel.IsDisabled)
                Context.Server.Transfer("~/publiclinkerror.aspx?error=linkisdisabled");
            else if (IsPolicyExpired(publicLinkModel))
                Context.Server.Transfer("~/publiclinkerror.aspx?error=linkhasexpiredpolicy");
            else if (IsExpired(publicLinkModel))
                Context.Server.Transfer("~/publiclinkerror.aspx?error=linkhasexpired");
            else if (IsPolicyHitLimitReached(publicLinkModel))
                Context.Server.Transfer("~/publiclinkerror.aspx?error=linklimitreachedpolicy");
            else if (IsHitLimitReached(publicLinkModel))
                Context.Server.Transfer("~/publiclinkerror.aspx?error=linklimitreached");
            else if (IsPasswordProtected(publicLinkModel))
            {
                // HttpRequest's indexer looks in the query string, form, cookies and server
                // variables, so the password may come from any of them.
                string password = Request["password"];

                if (string.IsNullOrEmpty(password))
                    Context.Server.Transfer("~/publiclinkerror.aspx?passwordfor=" + resourceName);
                else if (!CheckPassword(publicLinkModel, password))
                    Context.Server.Transfer("~/publiclinkerror.aspx?passwordfor=" + resourceName + "&error=invalidpassword");
            }

            // Variables in the stored root folder name and location are filled in for the user
            // named on the link, not for the visitor.
            UserNameInfo userNameInfo = new UserNameInfo(publicLinkModel.UserName);

            FileManagerFolder folder = new FileManagerRootFolder
            {
                Name = RootFolder.ReplaceVariables(publicLinkModel.RootFolderName, userNameInfo),
                Location = RootFolder.ReplaceVariables(Location.Parse(publicLinkModel.RootFolderLocation), userNameInfo) 
            }.GetFolder(publicLinkModel.Path);

            bool resourceFound = false;

            using (FileSystem fileSystem = folder.GetFileSystem())
            {
                // If a folder link's folder is missing, the link falls through to the file check
                // with the same name.
                if (publicLinkModel.IsFolder && fileSystem.FolderExists(publicLinkModel.Name))
                {
                    resourceFound = true;
                    CountHit(publicLinkModel);
                }
                else if (fileSystem.FileExists(publicLinkModel.Name))
                {
                    resourceFound = true;
                    CountHit(publicLinkModel);

                    // The chunked-transfer threshold is null when the setting is null.
                    FileResponse fileResponse = new FileResponse(
                        base.Context, ApplicationContext.Settings.DownloadWithChunkedTransferThreshold?.SizeInBytes
                    );

                    IFile file = fileSystem.GetFile(publicLinkModel.Name);

                    using (Stream outputStream = fileSystem.OpenFile(publicLinkModel.Name, FileAccessOption.Read))
                        fileResponse.Transmit(outputStream, publicLinkModel.Name, file.DateModified, 
                            file.Size, publicLinkModel.ForceSave, null, false, false, false);
                }
            }

            if (!resourceFound)
                Context.Server.Transfer("~/publiclinkerror.aspx?error=resourcenotfound");

            ApplicationContext.PublicLinkReceiving(Context, publicLinkModel);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Counts the hit of a found file or folder before it is sent: the count is re-read, checked
        /// against the limits and written as that value plus one under a lock, so requests that run at
        /// the same time neither lose hits nor pass the limit. A reached limit transfers to the error page.
        /// </summary>
        private void CountHit(PublicLinkModel publicLinkModel)
        {
            string error = null;
            lock (_hitCountLock)
            {
                PublicLinkModel currentLink = ApplicationContext.DataContext.GetPublicLink(publicLinkModel.Id, publicLinkModel.NameForUrl, null) ?? publicLinkModel;
                if (IsPolicyHitLimitReached(currentLink))
                    error = "linklimitreachedpolicy";
                else if (IsHitLimitReached(currentLink))
                    error = "linklimitreached";
                else
                    ApplicationContext.DataContext.UpdatePublicLink(currentLink.Id, currentLink.HitCount + 1);
            }

            if (error != null)
                Context.Server.Transfer("~/publiclinkerror.aspx?error=" + error);
        }

        /// <summary>
        /// Returns the URL version. It is 1 for a name with no slash, with id 0 and the whole text
        /// as the name; 2 when the part before the first slash is an integer; null when that part
        /// is a hash that decodes to exactly one id; and -1 otherwise, with the id left at 0.
        /// </summary>
        private int? GetIdAndNameForUrlFromResourceName(string resourceName, out int publicLinkId, out string nameForUrl)
        {
            int index = resourceName.IndexOf('/');

            if (index == -1)
            {
                publicLinkId = 0;
                nameForUrl = resourceName;

                return 1;
            }

            string encoded = resourceName.Substring(0, index);
            // Only the first slash splits the text, so "abc/x/y" gives the name "x/y".
            nameForUrl = resourceName.Substring(index + 1);

            if (int.TryParse(encoded, out publicLinkId))
                return 2;

            int[] ids = ApplicationContext.IdHasher.Decode(encoded);

            if (ids.Length == 1)
            {
                publicLinkId = ids[0];
                return null;
            }

            return -1;
        }

        #endregion

        #region Public Static Methods

        public static string GetAbsolutePath(PublicLinkModel publicLinkModel)
        {
            // Joins the root folder's full path, with variables filled in for the link's user,
            // with the link's path and then the link's name.
            return (string)FileManagerRootFolder.GetFullPath(
                RootFolder.ReplaceVariables(publicLinkModel.RootFolderName, new UserNameInfo(publicLinkModel.UserName)), publicLinkModel.Path
            ).Append(publicLinkModel.Name);
        }

        public static bool IsPolicyExpired(PublicLinkModel publicLinkModel)
        {
            // The setting is in days, and zero or less turns the policy off. With 30, a link
            // expires once the current local time is more than 30 days past its creation time.
            if (ApplicationContext.Settings.MaximumPublicLinkAge > 0)
                return DateTime.Now > publicLinkModel.CreationTime.AddDays(ApplicationContext.Settings.MaximumPublicLinkAge);

            return false;
        }

        public static bool IsExpired(PublicLinkModel publicLinkModel)
        {
            // A link without an expiration time never expires by this check.
            return publicLinkModel.ExpirationTime.HasValue && DateTime.Now > publicLinkModel.ExpirationTime;
        }

        public static bool IsPolicyHitLimitReached(PublicLinkModel publicLinkModel)
        {
            // Zero or less turns the policy off. With a limit of 5 the check is true once HitCount
            // is 5, so five hits are served.
            return ApplicationContext.Settings.MaximumPublicLinkHits > 0 && publicLinkModel.HitCount >= ApplicationContext.Settings.MaximumPublicLinkHits;
        }

        public static bool IsHitLimitReached(PublicLinkModel publicLinkModel)
        {
            // A null HitLimit means the link has no limit of its own.
            return publicLinkModel.HitLimit.HasValue && publicLinkModel.HitCount >= publicLinkModel.HitLimit;
        }

        public static bool IsPasswordProtected(PublicLinkModel publicLinkModel)
        {
            // Only null means no password; an empty stored value still counts as protected.
            return publicLinkModel.Password != null;
        }

        public static bool CheckPassword(PublicLinkModel publicLinkModel, string password)
        {
            return CryptoManager.PasswordEquals(password, publicLinkModel.Password);
        }

        public static string GetResourceName(PublicLinkModel publicLinkModel)
        {
            // Builds the forms that GetIdAndNameForUrlFromResourceName reads. Version 1 is the
            // name alone, version 2 gives "42/report" for id 42 and name "report", and any other
            // version puts the hashed id before the slash.
            switch (publicLinkModel.UrlVersion)
            {
                case 1:
                    return publicLinkModel.NameForUrl;
                case 2:
                    return publicLinkModel.Id + "/" + publicLinkModel.NameForUrl;
                default:
                    return ApplicationContext.IdHasher.Encode(publicLinkModel.Id) + "/" + publicLinkModel.NameForUrl;
            }
        }

        #endregion
    }
}
