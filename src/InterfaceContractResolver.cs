/*
 * Two Json.NET contract resolvers. InterfaceContractResolver builds property lists from one fixed
 * type given to its constructor, whatever type is being serialised. StructureContractResolver
 * logs, through Unity's Debug, each object contract and property it creates. It also sets
 * ItemTypeNameHandling to All on dynamic and ISerializable contracts, and offers a shared
 * Instance.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Schema;
using UnityEngine;
using System.Reflection;

public class InterfaceContractResolver : DefaultContractResolver
{

    readonly Type _InterfaceType; 
    public InterfaceContractResolver(Type InterfaceType)
    {
        this._InterfaceType = InterfaceType; 
    }

    /// <summary>
    /// The requested type is ignored, so every object gets only the properties declared on
    /// _InterfaceType; members that type lacks are left out of the JSON.
    /// </summary>
    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
    {
        return base.CreateProperties(_InterfaceType, memberSerialization); 
    }
}

public class StructureContractResolver : DefaultContractResolver {

    protected override JsonObjectContract CreateObjectContract(Type objectType) {
        var contract = base.CreateObjectContract(objectType);
        Debug.LogFormat("objectType: {0}", objectType);
        return contract;
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
        Debug.LogFormat("member: {0}, memberSerialization: {1}", member, memberSerialization);
        return base.CreateProperty(member, memberSerialization);
    }

    /// <summary>
    /// ItemTypeNameHandling.All makes Json.NET write $type for each item of these contracts, so
    /// items can be read back as their concrete types.
    /// </summary>
    protected override JsonDynamicContract CreateDynamicContract(Type objectType) {
        var contract = base.CreateDynamicContract(objectType);
        contract.ItemTypeNameHandling = TypeNameHandling.All;
        return contract;
    }
    protected override JsonISerializableContract CreateISerializableContract(Type objectType) {
        var contract = base.CreateISerializableContract(objectType);
        contract.ItemTypeNameHandling = TypeNameHandling.All;
        return contract;
    }

    public static readonly StructureContractResolver Instance = new StructureContractResolver();
}
