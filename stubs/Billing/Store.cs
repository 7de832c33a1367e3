// Stand-in for the store's billing service: every purchase answers unpaid unless a test marked the sku paid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Billing {
	public static class Store {
		public const int ERROR_UNPAID = 1;

		private static readonly HashSet<string> _paid = new HashSet<string>();

		/// <summary>Answers through exactly one of the callbacks, at once.</summary>
		public static void Purchase(string sku, Action<string> paid, Action<int, string> unpaid) {
			Debug.Log("Billing: purchase of " + sku + " requested");
			if (_paid.Remove(sku)) {
				paid(sku);
			} else {
				unpaid(ERROR_UNPAID, "Purchase of " + sku + " was not paid");
			}
		}

		/// <summary>For tests only: the next purchase of this sku succeeds.</summary>
		public static void MarkPaid(string sku) {
			_paid.Add(sku);
		}
	}
}
