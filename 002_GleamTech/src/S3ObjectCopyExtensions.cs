/*
 * Rewrites an S3 object's metadata in place by copying the object onto itself. It reads the
 * current metadata, carries it into a copy request, lets the caller edit that request, then sends
 * it. Both service calls block until they finish.
 */
using System;
using Amazon.S3;
using Amazon.S3.Model;
using GleamTech.Util;

internal static class S3ObjectCopyExtensions
{
    public static void CopyObjectWithMetadata(this IAmazonS3 client, string bucketName, string key,
            Action<CopyObjectRequest> updateCallback)
    {
        GetObjectMetadataResponse getObjectMetadataResponse = AsyncUtil.RunSync(() =>
            client.GetObjectMetadataAsync(new GetObjectMetadataRequest
            {
                BucketName = bucketName,
                Key = key
            }));

        // Same bucket and key as source and destination, with REPLACE, so the object keeps only
        // the metadata this request sends. That is why existing values are copied in first.
        CopyObjectRequest copyObjectRequest = new CopyObjectRequest
        {
            SourceBucket = bucketName,
            SourceKey = key,
            DestinationBucket = bucketName,
            DestinationKey = key,
            MetadataDirective = S3MetadataDirective.REPLACE
        };

        foreach (var metadataKey in getObjectMetadataResponse.Metadata.Keys)
            copyObjectRequest.Metadata[metadataKey] = getObjectMetadataResponse.Metadata[metadataKey];

        // Only these three headers are carried from the current object.
        copyObjectRequest.Headers.ContentType = getObjectMetadataResponse.Headers.ContentType;
        copyObjectRequest.Headers.ContentDisposition = getObjectMetadataResponse.Headers.ContentDisposition;
        copyObjectRequest.Headers.CacheControl = getObjectMetadataResponse.Headers.CacheControl;

        // The callback may add, change or remove entries before anything is sent.
        updateCallback(copyObjectRequest);

        if (copyObjectRequest.Metadata.Count == 0 && copyObjectRequest.Headers.Count == 0)
            //Avoid copy to self when there is no update to perform
            return;

        AsyncUtil.RunSync(() =>
            client.CopyObjectAsync(copyObjectRequest));
    }
}
