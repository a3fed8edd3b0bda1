using UnityEngine;

using library.sys;
using library.ui;
using library.data;
using library.exchange;

namespace library.io {
public class PurchaseItemFactory{

	public PurchaseItemFactory() {
	  }
  }
}
