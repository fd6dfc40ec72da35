/*
 * Holds collections of rows, each row an object array, for serialization to JSON with
 * Newtonsoft.Json. A caller fills only the lists it needs, and only those appear in the output.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GleamTech.FileVista
{
	public class CollectionResult
	{
		/// <summary>
		/// Every list starts as null, and nothing here creates one.
		/// </summary>
		private List<object[]> _users;
		private List<object[]> _groups;
		private List<object[]> _rootFolders;
		private List<object[]> _events;
		private List<object[]> _publicLinks;
		private List<object[]> _usersAndGroups;
		private List<object[]> _foldersOfRootFolder;
		private bool _pathNotExists;

		/// <summary>
		/// Ignore leaves a property out of the JSON when it equals its default, so a list that was
		/// never set, and so is still null, produces no key at all.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<object[]> Users
		{
			get { return _users; }
			set { _users = value; }
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<object[]> Groups
		{
			get { return _groups; }
			set { _groups = value; }
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<object[]> RootFolders
		{
			get { return _rootFolders; }
			set { _rootFolders = value; }
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<object[]> Events
		{
			get { return _events; }
			set { _events = value; }
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<object[]> PublicLinks
		{
			get { return _publicLinks; }
			set { _publicLinks = value; }
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<object[]> UsersAndGroups
		{
			get { return _usersAndGroups; }
			set { _usersAndGroups = value; }
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<object[]> FoldersOfRootFolder
		{
			get { return _foldersOfRootFolder; }
			set { _foldersOfRootFolder = value; }
		}

		/// <summary>
		/// As a bool, this is written only when true, because false is its default and is dropped
		/// like an unset list.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool PathNotExists
		{
			get { return _pathNotExists; }
			set { _pathNotExists = value; }
		}
	}
}
