/*
 * Represents a method's return type as one stored object, either a MethodDefinition or an IType,
 * plus custom attributes gathered one at a time through AddAttribute. When the stored object is a
 * MethodDefinition, both getters first make it finish loading before answering.
 */
using System;
using Reflector.CodeModel;

namespace App.Metadata
{
    #region class MethodReturnType
    sealed internal class MethodReturnType2 : Reflector.CodeModel.IMethodReturnType, Reflector.CodeModel.ICustomAttributeProvider
    {
        private Object _type;
        private ICustomAttribute[] _attrs = null;
        internal MethodReturnType2(MethodDefinition parameter)
        {
            this._type = parameter;
        }
        internal MethodReturnType2(IType type)
        {
            this._type = type;
        }
        public IType Type
        {
            get {
                var tr = this._type as MethodDefinition;
                if (tr != null) tr.EnsureGenericArgumentsLoaded();
                // The cast is made for a MethodDefinition too, so that object must also be an
                // IType or this getter throws InvalidCastException.
                return (IType)this._type;
            }
            set { this._type = value; }
        }
        public ICustomAttributeCollection Attributes
        {
            get {
                var tr = this._type as MethodDefinition;
                if (tr != null) tr.GetMetadataReader().LoadCustomAttributes();
                // Each call wraps the array in a new collection; with nothing added, GetEmpty's
                // collection is returned instead.
                return _attrs == null ? 
                    CustomAttributeCollection2.GetEmpty() :  
                    new CustomAttributeCollection2(_attrs); 
            }
        }
        internal void AddAttribute(ICustomAttribute attr)
        {
            if(_attrs == null)
            {
                _attrs = new ICustomAttribute[] { attr };
            } else
            {
                // Grows by exactly one slot per add, copying the old entries, so insertion order
                // is kept.
                var newList = new ICustomAttribute[_attrs.Length + 1];
                _attrs.CopyTo(newList, 0);
                newList[_attrs.Length] = attr;
                _attrs = newList;
            }
        }
        public override string ToString()
        {
            return this._type.ToString();
        }
    }
    #endregion
}
