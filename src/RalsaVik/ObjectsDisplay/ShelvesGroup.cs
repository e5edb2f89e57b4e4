/*
 * Tracks which of three shelves each book sits on and exposes itself as a static instance set in
 * Awake. Set moves a book off its current shelf and onto the shelf for the given queue. AnimateOut
 * pushes every other book back and hides it, then brings the selected book forward and opens it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using RalsaVik.DataRetrieving;


namespace RalsaVik.ObjectsDisplay
{
	public class ShelvesGroup : MonoBehaviour
	{
		public enum ShelfQueue
		{
			Loading,
			Pending,
			Ready
		}

		public static ShelvesGroup Instance { get; private set; }

		[SerializeField] 
		Shelf pendingshelf;

		[SerializeField] 
		Shelf readyShelf;

		[SerializeField] 
		Shelf loadingShelf;

		Dictionary<CardCollectionSKUInterface, Shelf> elements = new Dictionary<CardCollectionSKUInterface, Shelf>();

		void Awake()
		{
			Instance = this;
		}

		public void Set(CardCollectionSKUInterface book, ShelfQueue queue)
		{
			Shelf shelf = QueueToShelf(queue);

			// The book is removed from its old shelf first, so moving it to the same queue frees
			// its slot and re-adds it to the first free slot, replaying the move animation.
			if (elements.ContainsKey(book))
			{
				elements[book].Remove(book);
			}

			elements[book] = shelf;
			shelf.Add(book);
		}

		Shelf QueueToShelf(ShelfQueue queue)
        {
			switch(queue)
            {
				case ShelfQueue.Loading:
					return loadingShelf;
				case ShelfQueue.Pending:
					return pendingshelf;
				case ShelfQueue.Ready:
					return readyShelf;
				default:
					return pendingshelf;
			}
		}
		
		/// <summary>
		/// Forgets the mapping and every shelf's slots; the book objects themselves are left in
		/// place.
		/// </summary>
		public void Clear()
		{
			elements.Clear();
			loadingShelf.Clear();
			pendingshelf.Clear();
			readyShelf.Clear();
		}


		public void AnimateOut(CardCollectionSKUInterface selectedBook)
		{
			foreach (var book in elements.Keys)
			{
				if (book != selectedBook && book != null)
					book.transform
					.DOLocalMoveZ(-5, 0.5f)
					.OnComplete(() => book.gameObject.SetActive(false));
			}

			selectedBook.transform
				.DOLocalMove(new Vector3(0, 0, 0.5f), 0.5f)
				.OnComplete(()=> selectedBook.GetComponent<Animator>().SetBool("Opened", true));
		}
	}
}
