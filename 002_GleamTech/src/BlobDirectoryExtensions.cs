/*
 * Extension methods that treat blob prefixes as directories, where an empty prefix stands for the
 * container itself. A directory exists when a listing under its prefix returns anything, and it is
 * created by uploading an empty blob with the folder MIME type. CopyBlob blocks until a
 * server-side copy finishes.
 */
using Microsoft.Azure.Storage.Blob;
using System;
using System.Linq;
using System.Threading;
using Microsoft.Azure.Storage;
using GleamTech.AspNet;

internal static class BlobDirectoryExtensions
{
    public static bool DirectoryExists(this CloudBlobDirectory cloudBlobDirectory)
    {
        if (cloudBlobDirectory.Prefix.Length == 0)
            return cloudBlobDirectory.Container.Exists();

        try
        {
            // One result is enough, because only whether anything is listed under the prefix
            // matters.
            return cloudBlobDirectory.Container.ListBlobsSegmented(
                prefix: cloudBlobDirectory.Prefix,
                useFlatBlobListing: false,
                blobListingDetails: BlobListingDetails.None,
                maxResults: 1,
                currentToken: null,
                options: null,
                operationContext: null).Results.Any();
        }
        catch (StorageException ex)
        {
            //Just in case we get storage container not found, but we shouldn't
            if (ex.RequestInformation.HttpStatusCode == 404)
                return false;
            else
                throw;
        }
    }
        
    public static void CreateDirectory(this CloudBlobDirectory cloudBlobDirectory)
    {
        if (cloudBlobDirectory.Prefix.Length == 0)
        {
            cloudBlobDirectory.Container.Create();
            return;
        }

        // The empty blob is named after the directory's relative path, so a later DirectoryExists
        // listing finds it.
        var cloudBlockBlob = cloudBlobDirectory.GetBlockBlob();
        cloudBlockBlob.Properties.ContentType = MimeMapping.GetFolderMimeType();
        cloudBlockBlob.UploadText(string.Empty);
    }

    public static void CopyBlob(this CloudBlob cloudBlob, CloudBlob sourceCloudBlob)
    {
        cloudBlob.StartCopy(sourceCloudBlob.Uri);

        //The copy runs asynchronously, so wait here until it is finished
        while (cloudBlob.CopyState.Status == CopyStatus.Pending)
        {
            // Polls once per second. FetchAttributes refreshes CopyState; without it the loop
            // would never see the status change.
            Thread.Sleep(1000);
            cloudBlob.FetchAttributes();
        }

        // Any final status other than Success throws, carrying the service's description.
        if (cloudBlob.CopyState.Status != CopyStatus.Success)
        {
            throw new Exception("Copy failed: " + cloudBlob.CopyState.StatusDescription);
        }
    }

    public static CloudBlockBlob GetBlockBlob(this CloudBlobDirectory cloudBlobDirectory)
    {
        return cloudBlobDirectory.Container.GetBlockBlobReference(cloudBlobDirectory.GetRelativeName());
    }

    public static CloudBlockBlob GetBlockBlob(this CloudBlob cloudBlob)
    {
        return cloudBlob.Container.GetBlockBlobReference(cloudBlob.GetRelativeName());
    }

    public static string GetUnescapedPath(this IListBlobItem listBlobItem)
    {
        return Uri.UnescapeDataString(listBlobItem.Uri.AbsolutePath);
    }

    public static string GetRelativeName(this IListBlobItem listBlobItem)
    {
        // For example, container path "/files" and blob path "/files/a%20b.txt" give "/a%20b.txt",
        // then "/a b.txt", then "a b.txt".
        return Uri.UnescapeDataString(listBlobItem.Uri.AbsolutePath.Substring(listBlobItem.Container.Uri.AbsolutePath.Length))
            .TrimStart(new[] { '/' });
    }
}
