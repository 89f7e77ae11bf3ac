/*
 * Locates a scene GameObject by name, by tag or by both, and can remember the hit until ClearCache
 * is called. Candidates come from GameObject.Find and FindWithTag. Each candidate is then checked
 * against every enabled filter, so with both filters on only an object matching both the name and
 * the tag is returned.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace RenviRel.Cinematics
{
	public class ObjectFinder : MonoBehaviour
	{
		public string Name;
		
		public bool UseNameFilter = true;
		
		public bool UseTagFilter;
		public string Tag;
		
		public bool CacheResults = true;
		
		private GameObject cachedResult;
		
		public GameObject FindTarget() {
			// Unity's bool conversion also treats a destroyed cached object as missing, which
			// forces a new search.
			if (cachedResult) {
				return cachedResult;
			}
			
			HashSet<GameObject> results = new HashSet<GameObject>();
			
			if (UseNameFilter) {
				GameObject nameObject = GameObject.Find(Name);
				if (nameObject != null) {
					results.Add(nameObject);
				}
			}
			
			if (UseTagFilter) {
				GameObject tagObject = GameObject.FindWithTag(Tag);
				if (tagObject != null && !results.Contains(tagObject)) {
					results.Add(tagObject);
				}
			}
			
			// With both filters on, an object found by name whose tag differs fails and is
			// skipped; null is returned if no candidate passes or both filters are off.
			foreach (GameObject result in results) {
				if (PassesFilters(result)) {
					if (CacheResults) {
						cachedResult = result;
					}
					
					return result;
				}
			}
			
			return null;
		}
		
		private bool PassesFilters(GameObject gameObject) {
			if (UseNameFilter && !gameObject.name.Equals(Name)) {
				return false;
			}
			
			if (UseTagFilter && !gameObject.tag.Equals(Tag)) {
				return false;
			}
			
			return true;
		}
		
		public void ClearCache() {
			cachedResult = null;
		}
	}
}
