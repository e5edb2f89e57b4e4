/*
 * Lays books out in a grid of slots centred on the shelf, reusing gaps left by removed books
 * before growing the list. Add animates a book into its slot and, once it lands, subscribes to its
 * highlight event, so a highlighted book lifts slightly and shows its collection title. Remove and
 * Clear unsubscribe.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using RalsaVik.DataRetrieving;

namespace RalsaVik.ObjectsDisplay
{
	public class Shelf : MonoBehaviour
	{
		const float ANIMATION_DURATION = 2;

		[SerializeField]
		int maxItemsPerRow;

		[SerializeField]
		Vector2 itemSize;

		/// <summary>
		/// A null entry is a freed slot, which keeps the index, and so the position, of every later
		/// book fixed.
		/// </summary>
		List<CardCollectionSKUInterface> elements = new List<CardCollectionSKUInterface>();

		[SerializeField]
		TextMeshProUGUI title;

		[SerializeField]
		string defaultTitle = string.Empty;

		public void Add(CardCollectionSKUInterface book)
		{
			if (elements.Contains(book)) return;

			var tr = book.transform;
			// Try to find an empty element
			int i = FirstAvailableIndex();
			if(i != -1){
				elements[i] = book;
			}
			else{
				elements.Add(book);
				i = elements.Count - 1;
			}

			// The book moves forward, is reparented, then turns and slides into its slot starting
			// at 1 second, and finally moves back to depth 0. A book moved on meanwhile is not
			// highlighted by this shelf.
			DOTween.Sequence()
				.Append(tr.DOLocalMoveZ(0.5f, 0.5f))
				.AppendCallback(() => tr.SetParent(transform))
				.Insert(1, tr.DOLocalRotateQuaternion(Quaternion.identity, ANIMATION_DURATION))
				.Insert(1, tr.DOLocalMove(IndexToPosition(i) + (Vector3.forward * 0.5f), ANIMATION_DURATION))
				.Append(tr.DOLocalMoveZ(0, 0.5f))
				.OnComplete(()=> { if (elements.Contains(book)) book.OnHighlighted += Highlight; });
		}

		public void Remove(CardCollectionSKUInterface book)
		{
			int i = elements.FindIndex(item => item == book);
			if(i != -1){
				elements[i].OnHighlighted -= Highlight;
				// Nulled rather than removed so the other books keep their slots.
				elements[i] = null;
			}
		}

		void Highlight(CardCollectionSKUInterface book, CardsCollection collection, bool highlighted)
		{
			var tr = book.transform;
			tr.DOLocalMoveZ(highlighted ? 0.05f : 0, 0.25f);
			// Unhighlighting restores the default title only while the title still shows this
			// collection, so a newer highlight's title is not wiped.
			if (highlighted)
				title.text = collection.Title;
			else if (title.text == collection.Title)
				title.text = defaultTitle;
		}

		public void Clear(){
			elements.ForEach(book => { if (book != null) book.OnHighlighted -= Highlight; });
			elements.Clear();
		}


		int FirstAvailableIndex()
		{
			return elements.FindIndex(i => i == null);
		}

		/// <summary>
		/// With 4 per row and an item width of 1, index 5 is row 1, col 1, giving x = 1 - 1.5 =
		/// -0.5 and y = -itemSize.y; columns are centred on x = 0 and rows go downward.
		/// </summary>
		Vector3 IndexToPosition(int index)
		{
			// Update the element position
			int row = index / maxItemsPerRow;
			int col = index % maxItemsPerRow;
			return new Vector3(
				col * itemSize.x - (maxItemsPerRow - 1) * itemSize.x / 2.0f,
				row * -itemSize.y,
				0);
		}
	}
}
