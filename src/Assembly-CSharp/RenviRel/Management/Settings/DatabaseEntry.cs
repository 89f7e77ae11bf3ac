/*
 * One serializable key and value text pair of a settings database.
 */
using System;
using UnityEngine;

namespace RenviRel.Management.Settings
{
   	[Serializable]
	public class DatabaseEntry
	{
		public string Key;

		public string Value;
	}
}
