/*
 * Component holding the entries that SettingsManager seeds into PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Management.Settings
{
	public class SettingsDatabase : MonoBehaviour
	{
		public List<DatabaseEntry> Settings;
	}
}
