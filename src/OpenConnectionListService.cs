/*
 * Represents one entry of a product selection list, built from a device, a bare connection, or
 * neither for the two subclasses that show fixed resource text. Name properties read device
 * information through null checks and fall back to an empty string, and the connection used is the
 * device's own when it has one. ToString joins these names into the list text, while Equals and
 * the explicit comparer decide when two entries denote the same product.
 */
using System;
using System.Collections;
using System.Drawing;
using Nokia.CareSuite.Connectivity;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
	internal class ProductSelectionListItem : System.Collections.Generic.IEqualityComparer<ProductSelectionListItem>
	{
		/// <summary>
		/// Set only by the connection constructor; items built from a device leave it null and take
		/// their connection from the device.
		/// </summary>
		private readonly IConnection connection = null;
		private string NickName
		{
			get
			{
				if (Device != null && Device.Information != null && !string.IsNullOrEmpty(Device.Information.NickName))
				{
					return Device.Information.NickName;
				}
				return string.Empty;
			}
		}

		private string ModelName
		{
			get
			{
				if (Device != null && Device.Information != null && !string.IsNullOrEmpty(Device.Information.ModelName))
				{
					return Device.Information.ModelName;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Prefers the type designator reported in device information and falls back to the one
		/// reported by the device's connection.
		/// </summary>
		private string TypeDesignator
		{
			get
			{
				if (Device != null && Device.Information != null && !string.IsNullOrEmpty(Device.Information.TypeDesignator))
				{
					return Device.Information.TypeDesignator;
				}
				else if (Device != null && Device.Connection != null && !string.IsNullOrEmpty(Device.Connection.TypeDesignator))
				{
					return Device.Connection.TypeDesignator;
				}
				return string.Empty;
			}
		}

		private string ConnectionName
		{
			get
			{
				if(Device != null && Device.Connection != null && !string.IsNullOrEmpty(Device.Connection.Name))
				{
					return Device.Connection.Name;
				}
				else if (Connection != null && !string.IsNullOrEmpty(Connection.Name))
				{
					return Connection.Name;
				}
				return string.Empty;
			}
		}

		internal IDevice Device { get; private set; }

		/// <summary>
		/// A device's own connection wins over the stored one, so a device item whose device has no
		/// connection, and the parameterless item, both report null.
		/// </summary>
		internal IConnection Connection 
		{
			get
			{
				if (Device != null && Device.Connection != null)
				{
					return Device.Connection;
				}
				return this.connection;
			}
		}

		internal Bitmap Image
		{
            get
            {
                if (Device != null && Device.Information != null)
		          return Device.Information.Image;
                return null;
            }
		}

        internal bool Selected { get; set; }

		internal ProductSelectionListItem(IDevice device,bool isSelected)
		{
			if (device == null)
			{
				throw new ArgumentNullException("device", Properties.Resources.ProductSelectionItem_ConstructorArgumentNull);
			}

			Device = device;
            Selected = isSelected;
		}

		internal ProductSelectionListItem(IConnection connection,bool isSelected)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection", Properties.Resources.ProductSelectionItem_ConstructorArgumentNull);
			}
			this.connection = connection;
            Selected = isSelected;
		}

        /// <summary>
        /// Leaves both device and connection null, so the base ToString yields an empty string; the
        /// subclasses below override it with resource text.
        /// </summary>
        internal ProductSelectionListItem(bool isSelected)
        {
            Selected = isSelected;
        }

		public override string ToString()
		{
			string result = string.Empty;
			if (Connection != null)
			{
				result += ConnectionName;
			}
			if (Device != null)
			{
				if (Connection != null)
				{
					result += ": ";
				}
				// For example connection name COM1, designator T1, no nickname and model M1 gives
				// "COM1: T1 (M1)"; a nickname would replace the model in the brackets.
				if (!string.IsNullOrEmpty(TypeDesignator))
				{
					result += TypeDesignator; 
					if (!string.IsNullOrEmpty(NickName))
					{
						result += " (" + NickName + ")";
					}
					else if (!string.IsNullOrEmpty(ModelName))
					{
						result += " (" + ModelName + ")";
					}
				}
				else
				{
					result += Properties.Resources.ProductSelectionListItem_UnknownDevice;
				}
			}
			return result;
		}

		public override bool Equals(object obj)
		{
			ProductSelectionListItem productSelectionItem = obj as ProductSelectionListItem;

			// Two device items match on connection name plus model name; if either lacks a device,
			// the items match only when both have connections with equal ids.
			if (productSelectionItem != null &&
				Device != null &&
				productSelectionItem.Device != null)
			{
				return (ConnectionName.Equals(productSelectionItem.ConnectionName) &&
						ModelName.Equals(productSelectionItem.ModelName));
			}
            else if (productSelectionItem != null &&
                Connection != null && 
                productSelectionItem.Connection != null)
            {
                return (Connection.Id.Equals(productSelectionItem.Connection.Id));
            }
			return false;
		}

		public override int GetHashCode()
		{
			// Items that Equals calls equal share their connection's name, so they share a hash.
			return ConnectionName.GetHashCode();
		}

		bool System.Collections.Generic.IEqualityComparer<ProductSelectionListItem>.Equals(ProductSelectionListItem x, ProductSelectionListItem y)
		{
            // Unlike the Equals override, device items are compared here through the device's own
            // Equals rather than by their names.
            if (x.Device != null && y.Device != null)
            {
                return x.Device.Equals(y.Device);
            }
			else if (x.Connection != null && y.Connection !=null)
			{
				return x.Connection.Id.Equals(y.Connection.Id);
			}
			return false;
		}

		int System.Collections.Generic.IEqualityComparer<ProductSelectionListItem>.GetHashCode(ProductSelectionListItem obj)
		{
			// Delegates to the instance hash, which is the connection name's; equal devices and
			// equal connection ids share that name.
			return obj.GetHashCode();
		}
	}

    /// <summary>
    /// Carries no device or connection and shows a fixed resource string in place of a product
    /// name.
    /// </summary>
    class NoConnectionProductSelectionListItem : ProductSelectionListItem
    {
        internal NoConnectionProductSelectionListItem(bool isSelected)
            : base(isSelected)
        {
        }

        public override string ToString()
        {
            return Properties.Resources.NoConnectionProductSelectionListItem;
        }
    }

    /// <summary>
    /// Same shape as the entry above, differing only in the resource string it shows.
    /// </summary>
    class AutoConnectionSelectionProductSelectionListItem : ProductSelectionListItem
    {
        internal AutoConnectionSelectionProductSelectionListItem(bool isSelected)
            : base(isSelected)
        {
        }

        public override string ToString()
        {
            return Properties.Resources.AutoConnectionSelectionProductSelectionListItem;
        }
    }
}
