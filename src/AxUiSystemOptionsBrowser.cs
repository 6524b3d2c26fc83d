/*
 * Wraps an ActiveX control in a Windows Forms host and exposes one string property, the options
 * XML, which is passed straight through to the control's COM interface once the host has attached
 * it.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Interop.UiControllerSystem;

namespace SystemBuilder
{
    [DesignTimeVisible(true),
     AxHost.ClsidAttribute("{12d788d0-f905-433b-a351-e16f2b400515}")]
    public class AxUiSystemOptionsBrowser : AxHost
    {
        /// <summary>
        /// Stays null until AttachInterfaces succeeds; while it is null, both property accessors
        /// throw InvalidActiveXStateException instead of calling into COM.
        /// </summary>
        private IUiSystemOptionsBrowser ocx = null;

        public AxUiSystemOptionsBrowser() : base("12d788d0-f905-433b-a351-e16f2b400515")
        {
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // A failed cast is swallowed and leaves the field null.
                ocx = (IUiSystemOptionsBrowser)GetOcx();
            }
            catch (Exception) { }
        }


        [System.ComponentModel.DesignerSerializationVisibility(
             System.ComponentModel.DesignerSerializationVisibility.Hidden),
         DispId(1)]
        public virtual string SystemOptionsXML
        {
            get
            {
                if (ocx == null) { throw new AxHost.InvalidActiveXStateException("SystemOptionsXML", AxHost.ActiveXInvokeKind.PropertyGet); }
                return ocx.SystemOptionsXML;
            }
            set
            {
                if (ocx == null) { throw new AxHost.InvalidActiveXStateException("SystemOptionsXML", AxHost.ActiveXInvokeKind.PropertySet); }
                ocx.SystemOptionsXML = value;
            }
        }
    }
}
