// Stand-in for the device SDK's in-app purchase dialog (Sce.PlayStation.Core.Services): the store.
// It answers at once and unpaid: product info and ticket info finish OK with no valid ticket, and
// every purchase finishes Canceled. Only a test's own call to MarkPaidForTest marks a label paid.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Environment;

namespace Sce.PlayStation.Core.Services
{
	public class InAppPurchaseProduct
	{
		public string Label { get; internal set; }
		public string Price { get; internal set; }
		public bool IsTicketValid { get; internal set; }
	}

	public class InAppPurchaseDialog : IDisposable
	{
		static readonly HashSet<string> paid = new HashSet<string>();

		readonly List<InAppPurchaseProduct> products = new List<InAppPurchaseProduct>();

		public CommonDialogState State { get; private set; }
		public CommonDialogResult Result { get; private set; }
		public bool IsProductInfoComplete { get; private set; }
		public bool IsTicketInfoComplete { get; private set; }
		public List<InAppPurchaseProduct> ProductList { get { return products; } }

		/// <summary>For tests only: the store answers that this label has been paid for.</summary>
		public static void MarkPaidForTest(string label) { paid.Add(label); }

		/// <summary>For tests only: forget every payment.</summary>
		public static void ClearPaidForTest() { paid.Clear(); }

		public void GetProductInfo(string[] labels)
		{
			products.Clear();
			foreach (string label in labels)
			{
				products.Add(new InAppPurchaseProduct { Label = label, Price = "0.79", IsTicketValid = false });
			}
			IsProductInfoComplete = true;
			Finish(CommonDialogResult.OK);
		}

		public void GetTicketInfo()
		{
			foreach (InAppPurchaseProduct p in products) p.IsTicketValid = paid.Contains(p.Label);
			IsTicketInfoComplete = true;
			Finish(CommonDialogResult.OK);
		}

		public void Purchase(string label)
		{
			Finish(CommonDialogResult.Canceled);
		}

		void Finish(CommonDialogResult result)
		{
			State = CommonDialogState.Finished;
			Result = result;
		}

		public void Dispose() { }
	}
}
