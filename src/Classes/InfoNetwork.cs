/*
 * A property grid asks an ICustomTypeDescriptor for its properties instead of reflecting over the
 * type, so this collection can decide its own rows. GetProperties wraps each stored item in an
 * InfoNetworkitemDescriptor. Every other descriptor member falls back to the default metadata of
 * the collection object.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace JalviRio.ZalveRex.Rotator.Classes
{
    /// <summary>
    /// Rows for a property grid: the grid sees one read-only property per InfoNetworkitem, in the
    /// order they were added.
    /// </summary>
    public class InfoNetwork : CollectionBase, ICustomTypeDescriptor
    {
        /// <summary>
        /// From outside the class, items reach the list only through this method, so GetProperties
        /// can cast every element to InfoNetworkitem.
        /// </summary>
        public void Add(InfoNetworkitem item)
        {
            List.Add(item);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var properties = new PropertyDescriptorCollection(null);
            foreach (InfoNetworkitem row in List)
            {
                // The copy is needed because a foreach variable is read-only and cannot be passed
                // by ref.
                var item = row;
                properties.Add(new InfoNetworkitemDescriptor(ref item, attributes));
            }
            return properties;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // This is the unfiltered form: it forwards an empty attribute array.
            return GetProperties(new Attribute[0]);
        }

        #region ICustomTypeDescriptor
        /// <summary>
        /// Passing true as noCustomTypeDescriptor makes TypeDescriptor skip this class's own
        /// descriptor methods, so these calls return default metadata instead of calling back in
        /// here.
        /// </summary>
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        /// <summary>
        /// Every row's property is reported as owned by the collection itself.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
        #endregion
    }
}
