/*
 * The static constructor references RedisSessionStateProvider, which makes its assembly load.
 */
using System;
using Microsoft.Web.Redis;

internal static class RedisProviderLoader
{
    static RedisProviderLoader()
    {
        Console.WriteLine(typeof(RedisSessionStateProvider));
    }
}
