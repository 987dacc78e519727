/*
 * Exposes a plain name, category, description and value record to property-grid style consumers
 * through a read-only PropertyDescriptor. InfoNetworkitem holds the data, and
 * InfoNetworkitemDescriptor wraps one instance and answers every descriptor query from it while
 * ignoring the component argument, so the wrapped record is the only shared state.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace JalviRio.ZalveRex.Rotator.Classes
{
    public class InfoNetworkitem
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
    }
    public class InfoNetworkitemDescriptor : PropertyDescriptor
    {
        private InfoNetworkitem Item;

        /// <summary>
        /// The base descriptor takes its name from the item's Name at construction; a later rename
        /// changes DisplayName but not that base name.
        /// </summary>
        public InfoNetworkitemDescriptor(ref InfoNetworkitem myProperty, Attribute[] attrs) : base(myProperty.Name, attrs)
        {
            Item = myProperty;
        }
        #region PropertyDescriptor

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return null; }
        }

        public override object GetValue(object component)
        {
            return Item.Value;
        }

        public override string Description
        {
            get { return Item.Description; }
        }

        public override string Category
        {
            get { return Item.Category; }
        }

        public override string DisplayName
        {
            get
            {
                return Item.Name;
            }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override void ResetValue(object component)
        {
            
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Writes straight into the wrapped item, so GetValue and PropertyType reflect the new
        /// value immediately.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            Item.Value = value;
        }

        /// <summary>
        /// Taken from the current value's runtime type, not from a declared type.
        /// </summary>
        public override Type PropertyType
        {
            get { return Item.Value.GetType(); }
        }
        #endregion
    }
}
