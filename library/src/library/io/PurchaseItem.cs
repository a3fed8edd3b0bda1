/*
 * Holds one store item read from a server dictionary. load fills the fields from fixed keys and
 * parses the integer ones, and the properties expose them. print logs every field on one line. The
 * player currency and exchange rate keep their defaults here and are read only by print.
 */
using System.Collections.Generic;
using UnityEngine;

namespace library.io {
public class PurchaseItem{

		public PurchaseItem() {
		}

		private int _id;
		private string _sku;
		private string _title;
		private string _description;
		private string _name;
		private int _objId;
		private string _price;
		private int _quantity;
		private int _refid;
		private int _baseQuantity;
		/// <summary>
		/// Kept when the data has no category key.
		/// </summary>
		private string _category = "base";
		private string _currency;

	    private string playerCurrency = "USD";
	    private float playerExchangeRate = 1.0f;

		public int ID {
			get {
				return _id;
			}
			set {
				_id = value;
			}
		}
		public string SKU {
			get {
				return _sku;
			}
			set {
				_sku = value;
			}
		}
		public string Title {
			get {
				return _title;
			}
			set {
				_title = value;
			}
		}
		public string Description {
			get {
				return _description;
			}
			set {
				_description = value;
			}
		}
		public int ObjId {
			get {
				return _objId;
			}
			set {
				_objId = value;
			}
		}
		public string Price {
			get {
				return _price;
			}
			set {
				_price = value;
			}
		}
		public int Quantity {
			get {
				return _quantity;
			}
			set {
				_quantity = value;
			}
		}
		public int BaseQuantity {
			get {
				return _baseQuantity;
			}
			set {
				_baseQuantity = value;
			}
		}
		public string Category {
			get {
				return _category;
			}
			set {
				_category = value;
			}
		}
		public string Currency {
			get {
				return _currency;
			}
			set {
				_currency = value;
			}
		}
		/// <summary>
		/// Not filled by load; stays 0 unless set through this property.
		/// </summary>
		public int Refid {
			get {
				return _refid;
			}
			set {
				_refid = value;
			}
		}

	/// <summary>
	/// Every key except category and base_quantity must be present: a missing key throws
	/// KeyNotFoundException, a null value throws when ToString is called, and int.Parse throws
	/// FormatException on text such as 2.5.
	/// </summary>
	public void load( Dictionary<string,object> data, bool disableLocalCurrency = false ) {
			_id = int.Parse(data["id"].ToString());
			_sku = data["sku"].ToString();
			_objId = int.Parse(data["game_object_id"].ToString());
			// The price is kept as the text of the USD field, not converted or parsed.
			_price = data["price_USD"].ToString();
			_quantity = int.Parse(data["quantity"].ToString());
			_currency = data["currency"].ToString();
		if(data.ContainsKey("category")) {
			_category = data["category"].ToString();
		}
			// Base quantity defaults to quantity, so quantity 10 with no base_quantity gives 10
			// for both.
			_baseQuantity = _quantity;
		    if(data.ContainsKey("base_quantity")) {
		        _baseQuantity = int.Parse(data["base_quantity"].ToString());
		    }
			_title = data["title"].ToString();
			_description = data["description"].ToString();
			// The name has no key of its own and copies the title.
			_name = _title;
			if ( _sku == null ) {
				_sku = (_objId + 45 + _quantity + 45) + _currency.ToString();
			}
	    }

		public void print() {
			string output = "ID: " + _id +
			", SKU: " + _sku +
			", Title: " + _title +
			", Description: " + _description +
			", Name: " + _name +
			", Object Id: " + _objId +
			", Price: " + _price +
			", Quantity: " + _quantity +
			", Ref Id: " + _refid +
			", Base Quantity: " + _baseQuantity +
			", Currency: " + _currency +
			", Category: " + _category +
			", Player Currency: " + playerCurrency +
			", Player Exchange Rate: " + playerExchangeRate;
			Debug.Log(output);
		}
	}
}
