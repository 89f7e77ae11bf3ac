/*
 * Draws a row of page indicator sprites, one per page, and tracks which page is selected. Setting
 * PageCount rebuilds the indicators, lays them out with IndicatorSpacing, centers the row on
 * PageIndicatorsRoot and selects page 0. Selecting a page, either by code or by clicking an
 * indicator's Button, swaps the active and inactive sprites and raises OnPageSelected.
 */
using System;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Tools;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RenviRel.Gui.Components
{
	public class Carousel : MonoBehaviour
	{
		public Sprite InactiveIndicatorSprite;
		public Sprite ActiveIndicatorSprite;
		public Transform PageIndicatorsRoot;
		public Vector3 IndicatorSpacing = new Vector3(5f, 0f); 
		/// <summary>
		/// -1 means no page is selected.
		/// </summary>
		private int currentPageIndex = -1;
		private int pageCount;

		private List<PageIndicator> indicators;

		public delegate void PageSelectedDelegate(int pageIndex);
		public event PageSelectedDelegate OnPageSelected;

		public int PageCount
		{
			get { return pageCount; }
			set { SetTotalPages(value); }
		}


		public PageIndicator CurrentIndicator
		{
			get { return GetIndicator(currentPageIndex); }
		}
		
		
		public void SetPage(int index)
		{
			// Out-of-range indices and the current page are ignored, so OnPageSelected fires only
			// on a real change.
			if (index < 0 || index > (pageCount - 1) || index == currentPageIndex) return;

			if (CurrentIndicator != null)
				CurrentIndicator.Renderer.sprite = InactiveIndicatorSprite;

			currentPageIndex = index;
			CurrentIndicator.Renderer.sprite = ActiveIndicatorSprite;

			if (OnPageSelected != null)
				OnPageSelected(currentPageIndex);
		}

		public void SetTotalPages(int pageCount)
		{
			this.pageCount = pageCount;

			// Reset to -1 so the SetPage(0) below is not ignored as the current page; with zero
			// pages it is rejected and no indicator is active.
			currentPageIndex = -1;
			CreateIndicators();
			SetPage(0);
		}

		private void CreateIndicators()
		{
			// Old indicator GameObjects are destroyed before new ones are made.
			if (indicators != null)
				DestroyRenderers();

			indicators = new List<PageIndicator>(pageCount);

			for (var i = 0; i < pageCount; i++)
			{
				var indicator = CreateIndicator();
				indicator.Index = i;

				var gameObject = indicator.GameObject;
				gameObject.transform.parent = PageIndicatorsRoot;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.layer = Manager<GuiManager>.Instance.GuiLayer;

				indicators.Add(indicator);
			}

			CenterIndicators();
		}

		private PageIndicator CreateIndicator()
		{
			// Named after its position in the list, which CreateIndicators has already allocated.
			var indicator = new PageIndicator
			{
				GameObject = new GameObject(indicators.Count.ToString())
			};

			indicator.Renderer = indicator.GameObject.AddComponent<SpriteRenderer>();
			indicator.Renderer.sprite = InactiveIndicatorSprite;
			indicator.Button = indicator.GameObject.AddComponent<Button>();
			// The lambda captures this indicator, so a click reads its Index at click time, after
			// CreateIndicators has set it.
			indicator.Button.OnClicked += c => this.OnIndicatorClicked(indicator);

			return indicator;
		}

		[ContextMenu("Center indicators")]
		private void CenterIndicators()
		{
			// The bounds start at the root with zero size and grow to cover each renderer.
			var bounds = new Bounds(PageIndicatorsRoot.position, Vector3.zero);

			for (var i = 0; i < indicators.Count; i++)
			{
				PageIndicator indicator = indicators[i];
				Vector3 position = Vector3.zero;

				if (i > 0)
				{
					PageIndicator previous = indicators[i - 1];
					// Each indicator sits IndicatorSpacing past the previous one in local space;
					// with the default spacing, three indicators land at x 0, 5 and 10.
					position = previous.Transform.localPosition + IndicatorSpacing;
				}

				indicator.Transform.localPosition = position;
				bounds.Encapsulate(indicator.Renderer.bounds);
			}



			// Center
			Vector3 diff = PageIndicatorsRoot.position - bounds.center;

			// Every indicator is then shifted in world space by the gap between the root and the
			// bounds center, which centers the row on the root.
			for (var i = 0; i < indicators.Count; i++)
			{
				PageIndicator indicator = indicators[i];
				Vector3 indicatorPosition = indicator.Transform.position;
				indicatorPosition += diff;
				indicator.Transform.position = indicatorPosition;
			}
		}

		private void DestroyRenderers()
		{
			if (indicators == null) return;

			for (var i = 0; i < indicators.Count; i++)
			{
				var indicator = indicators[i];
				Destroy(indicator.GameObject);
			}

			indicators = null;
		}

		private PageIndicator GetIndicator(int index)
		{
			// Returns null for -1 or any index past the end instead of throwing.
			if (index < 0 || index > indicators.Count - 1) return null;
			return indicators[index];
		}

		private void OnIndicatorClicked(PageIndicator indicator)
		{
			SetPage(indicator.Index);
		}


		public class PageIndicator
		{
			public int Index;
			public GameObject GameObject;
			public SpriteRenderer Renderer;
			public Button Button;

			public Transform Transform
			{
				get { return GameObject.transform; }
			}
		}
	}
}
