/*
 * Holds one sale's data: its name, a priority, an expiry time, a payload, extra data and the
 * identifiers of the products it covers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.Store
{
	public class SaleInformation {
		public string Name;
		public long Priority = 0;
		public DateTime Expires;
		public PayloadDescription Payload;
		public IDictionary<string, object> Data;
		public List<string> ProductsIdentifiers = new List<string>(); 
	}
}
