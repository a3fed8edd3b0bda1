/*
 * Declares a factory class whose only member is an empty constructor.
 */
using UnityEngine;

using library.sys;
using library.data;

namespace library.io {
public class PurchaseItemFactory{

	public PurchaseItemFactory() {
	  }
  }
}
