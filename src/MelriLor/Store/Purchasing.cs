/*
 * Defines the stores a purchase can be listed in, and a serializable record holding one purchase's
 * name and its product id in each store. An indexer reads or writes the id for a given StoreType.
 */
using System;
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.Store
{
	///////////////////////////////////////////////////////////////////////////
	// Purchasing

	public enum StoreType
	{
		GooglePlay,
		iTunesConnect,
		Amazon,
		WelsaNo,
	}
	[System.Serializable]
	public class Purchasing
	{
		public string Name;
		public string GooglePlay;
		public string iTunesConnect;
		public string Amazon;
		public string WelsaNo;
		[HideInInspector] public IPurchaseInformation Pricing;


		public Purchasing(string name)
		{
			Name = name;
		}

		public string ProductIdentifier
		{
			get
			{
				// Always returns the GooglePlay id, whichever store is in use; the catalogue's
				// lookups by purchase identifier compare against this value.
				return GooglePlay;
			}
		}

		public string this[StoreType store]
		{
			get
			{
				switch (store)
				{
					case StoreType.GooglePlay:
						return GooglePlay;
					case StoreType.iTunesConnect:
						return iTunesConnect;
					case StoreType.Amazon:
						return Amazon;
					case StoreType.WelsaNo:
						return WelsaNo;
					default:
						return null;
				}
			}
			// Values outside the four StoreType members are ignored on write and read back as
			// null.
			set
			{
				switch (store)
				{
					case StoreType.GooglePlay:
						GooglePlay = value;
						break;
					case StoreType.iTunesConnect:
						iTunesConnect = value;
						break;
					case StoreType.Amazon:
						Amazon = value;
						break;
					case StoreType.WelsaNo:
						WelsaNo = value;
						break;
				}
			}
		}
	}
}
