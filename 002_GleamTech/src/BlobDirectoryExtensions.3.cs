/*
 * Treats a prefix inside a blob container as a directory. The helpers check whether it has
 * contents, write an empty marker blob, turn item URIs into container-relative names and list
 * every item. Each storage call goes through AsyncUtil.RunSync, so the methods return plain values
 * rather than tasks.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Collections.Generic;
using System;
using GleamTech.Util;
using System.Linq;

static class BlobDirectoryExtensions
{
    public static bool HasItems(this CloudBlobDirectory cloudBlobDirectory)
    {
        try
        {
            // Asks for at most one non-flat result under the prefix, which is enough to tell an
            // empty directory from a non-empty one.
            return AsyncUtil.RunSync(() => cloudBlobDirectory.Container.ListBlobsSegmentedAsync(cloudBlobDirectory.Prefix, false, BlobListingDetails.None, 1, null, null, null)).Results.Any();
        }
        catch (StorageException e)
        {
            // A 404 from the listing counts as no items; any other storage error propagates to the
            // caller.
            if (e.RequestInformation.HttpStatusCode == 404)
                return false;

            throw;
        }
    }

    public static void CreateDirectoryMarker(this CloudBlobDirectory cloudBlobDirectory)
    {
        // The marker is an empty blob named after the directory's relative name.
        AsyncUtil.RunSync(() => cloudBlobDirectory.GetBlockBlob().UploadTextAsync(string.Empty));
    }

    public static CloudBlockBlob GetBlockBlob(this CloudBlobDirectory cloudBlobDirectory)
    {
        return cloudBlobDirectory.Container.GetBlockBlobReference(cloudBlobDirectory.GetRelativeName());
    }

    public static CloudBlockBlob GetBlockBlob(this CloudBlob cloudBlob)
    {
        return cloudBlob.Container.GetBlockBlobReference(cloudBlob.GetRelativeName());
    }

    public static string GetItemPath(this IListBlobItem listBlobItem)
    {
        return Uri.UnescapeDataString(listBlobItem.Uri.AbsolutePath);
    }

    public static string GetRelativeName(this IListBlobItem listBlobItem)
    {
        // Example: container path /docs and item path /docs/a%20b/c.txt give /a%20b/c.txt, then a
        // b/c.txt. The cut happens before unescaping, so both lengths are measured in escaped
        // form.
        return Uri.UnescapeDataString(listBlobItem.Uri.AbsolutePath.Substring(listBlobItem.Container.Uri.AbsolutePath.Length)).TrimStart('/');
    }

    public static IEnumerable<IListBlobItem> ListBlobs(
        this CloudBlobDirectory cloudBlobDirectory, bool useFlatBlobListing = false, 
        BlobListingDetails blobListingDetails = BlobListingDetails.None,
        BlobRequestOptions options = null, OperationContext operationContext = null)
    {
        // The method is lazy, so no request is sent until enumeration starts. It fetches each page
        // only after the previous page is used up, and a null page size lets the service choose.
        // The loop ends only when no continuation token comes back.
        BlobContinuationToken continuationToken = null;

        do
        {
            var response = AsyncUtil.RunSync(() => cloudBlobDirectory.ListBlobsSegmentedAsync(
                useFlatBlobListing, blobListingDetails, null,
                continuationToken, options, operationContext));

            continuationToken = response.ContinuationToken;

            using (var enumerator = response.Results.GetEnumerator())
            {
                while (enumerator.MoveNext())
                    yield return enumerator.Current;
            }
        }
        while (continuationToken != null);
    }
}
