/*
 * Builds each contract as Newtonsoft's default resolver does, then gives types carrying the string
 * contract attribute a StringJsonConverter for that type.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace GleamTech.Json
{
    public class StringJsonContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            var jsonContract = base.CreateContract(objectType);

            // Passing true also finds the attribute on base classes.
            if (objectType.GetCustomAttribute<StringJsonContractAttribute>(true) != null)
                jsonContract.Converter = new StringJsonConverter(objectType);

            return jsonContract;
        }
    }
}
