/*
 * Holds nine values of caller-chosen types as an immutable record: the constructor sets them once
 * and they are read through get-only properties. Equality, hashing and text output each walk the
 * nine fields in the same declaration order. Each field is compared and hashed through its type's
 * default EqualityComparer, so two instances with equal fields act as the same dictionary key and
 * print the same text.
 */
using System;
using System.Diagnostics;

/// <summary>
/// The type parameters are independent, so two instances can only be equal when all nine type
/// arguments match. An instance never equals one built with a different type argument in any
/// position.
/// </summary>
internal sealed class ClientOptions<T0, T1, T2, T3, T4, T5, T6, T7, T8>
{
    [DebuggerHidden]
    public ClientOptions (T0 ElementId, T1 Language, T2 ResourceBasePath, T3 FileUltimateResourceBasePath, T4 ActionBasePath, T5 RootFolderId, T6 Path, T7 FileName, T8 PublicLinks)
    { this._elementId = ElementId; this._language = Language; this._resourceBasePath = ResourceBasePath; this._fileUltimateResourceBasePath = FileUltimateResourceBasePath; this._actionBasePath = ActionBasePath; this._rootFolderId = RootFolderId; this._path = Path; this._fileName = FileName; this._publicLinks = PublicLinks; }

    public T0 ElementId {get {return _elementId;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T0 _elementId;
    public T1 Language {get {return _language;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T1 _language;
    public T2 ResourceBasePath {get {return _resourceBasePath;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T2 _resourceBasePath;
    public T3 FileUltimateResourceBasePath {get {return _fileUltimateResourceBasePath;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T3 _fileUltimateResourceBasePath;
    public T4 ActionBasePath {get {return _actionBasePath;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T4 _actionBasePath;
    public T5 RootFolderId {get {return _rootFolderId;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T5 _rootFolderId;
    public T6 Path {get {return _path;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T6 _path;
    public T7 FileName {get {return _fileName;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T7 _fileName;
    public T8 PublicLinks {get {return _publicLinks;}} [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly T8 _publicLinks;

    [DebuggerHidden]
    public override bool Equals (object value)
    { var e = value as ClientOptions<T0, T1, T2, T3, T4, T5, T6, T7, T8>; return ReferenceEquals(this, e) || e != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(_elementId, e._elementId) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(_language, e._language) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(_resourceBasePath, e._resourceBasePath) && System.Collections.Generic.EqualityComparer<T3>.Default.Equals(_fileUltimateResourceBasePath, e._fileUltimateResourceBasePath) && System.Collections.Generic.EqualityComparer<T4>.Default.Equals(_actionBasePath, e._actionBasePath) && System.Collections.Generic.EqualityComparer<T5>.Default.Equals(_rootFolderId, e._rootFolderId) && System.Collections.Generic.EqualityComparer<T6>.Default.Equals(_path, e._path) && System.Collections.Generic.EqualityComparer<T7>.Default.Equals(_fileName, e._fileName) && System.Collections.Generic.EqualityComparer<T8>.Default.Equals(_publicLinks, e._publicLinks);
    }

    [DebuggerHidden]
    public override int GetHashCode ()
    { return unchecked(((((((((834564117 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(_elementId)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(_language)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(_resourceBasePath)) * -1521134295 + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(_fileUltimateResourceBasePath)) * -1521134295 + System.Collections.Generic.EqualityComparer<T4>.Default.GetHashCode(_actionBasePath)) * -1521134295 + System.Collections.Generic.EqualityComparer<T5>.Default.GetHashCode(_rootFolderId)) * -1521134295 + System.Collections.Generic.EqualityComparer<T6>.Default.GetHashCode(_path)) * -1521134295 + System.Collections.Generic.EqualityComparer<T7>.Default.GetHashCode(_fileName)) * -1521134295 + System.Collections.Generic.EqualityComparer<T8>.Default.GetHashCode(_publicLinks)); }

    [DebuggerHidden]
    public override string ToString ()
    { return string.Format(null, "{{ ElementId = {0}, Language = {1}, ResourceBasePath = {2}, FileUltimateResourceBasePath = {3}, ActionBasePath = {4}, RootFolderId = {5}, Path = {6}, FileName = {7}, PublicLinks = {8} }}", new object[]{_elementId, _language, _resourceBasePath, _fileUltimateResourceBasePath, _actionBasePath, _rootFolderId, _path, _fileName, _publicLinks}); }
}
