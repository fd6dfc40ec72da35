/*
 * Extension helpers over the Azure Storage blob client that run its asynchronous calls
 * synchronously via AsyncUtil.RunSync. They derive block blob references and relative names, page
 * through listings lazily, and test for or write folder markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using GleamTech.Util;

using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage;

internal static class BlobDirectoryExtensions
{
	/// <summary>
	/// Asks for at most one result under the prefix, without a flat listing. A 404 from the service
	/// yields false, and any other storage error is rethrown.
	/// </summary>
	public static bool HasBlobs(this CloudBlobDirectory cloudBlobDirectory)
	{
		try
		{
			var results = AsyncUtil.RunSync(() => cloudBlobDirectory.Container.ListBlobsSegmentedAsync(cloudBlobDirectory.Prefix, false, BlobListingDetails.None, 1, null, null, null));
			return results.Results.Any();
		}
		catch (StorageException ex)
		{
			if (ex.RequestInformation.HttpStatusCode == 404)
				return false;

			throw;
		}
	}

	/// <summary>
	/// Uploads zero-length text to the blob that GetBlockBlob derives from the directory's relative
	/// name.
	/// </summary>
	public static void CreateFolderMarker(this CloudBlobDirectory cloudBlobDirectory)
	{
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

    public static string GetBlobPath(this IListBlobItem listBlobItem)
    {
		return Uri.UnescapeDataString(listBlobItem.Uri.AbsolutePath);
    }

	/// <summary>
	/// Cuts the container path off before unescaping, then trims leading slashes: container "/c"
	/// and item "/c/a%20b/x" give "a b/x".
	/// </summary>
	public static string GetRelativeName(this IListBlobItem listBlobItem)
	{
		return Uri.UnescapeDataString(listBlobItem.Uri.AbsolutePath.Substring(listBlobItem.Container.Uri.AbsolutePath.Length)).TrimStart('/');
	}

	/// <summary>
	/// Yields items lazily, fetching each page synchronously only when enumeration reaches it,
	/// until the service returns no continuation token.
	/// </summary>
	public static IEnumerable<IListBlobItem> ListBlobs(this CloudBlobDirectory cloudBlobDirectory, bool useFlatBlobListing = false, BlobListingDetails blobListingDetails = BlobListingDetails.None, BlobRequestOptions options = null, OperationContext operationContext = null)
	{
		BlobContinuationToken continuationToken = null;
		do
		{
			var results = AsyncUtil.RunSync(() => cloudBlobDirectory.ListBlobsSegmentedAsync(useFlatBlobListing, blobListingDetails, null, continuationToken, options, operationContext));
			continuationToken = results.ContinuationToken;

			foreach (var item in results.Results)
				yield return item;
		} while (continuationToken != null);
	}
}
