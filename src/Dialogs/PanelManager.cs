using Eto.Forms;
using Rhino.UI;
using Rhino;
using System;
using Cephalopod.Form;

namespace Cephalopod.Dialogs
{
    /// <summary>
    /// Finds open panels by their class type, so code outside a panel can send data to it.
    /// </summary>
    class PanelManager
    {
        public PanelManager()
        {
        }

        /// <summary>
        /// Get the RHinoPanel by typing the class of the panel
        /// using this function allowas us to send information
        /// to the panel even while we are in the appliction plugin
        /// </summary>
        public static Panel GetPanel<T>( )
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            Guid panelId = GetPanelGUID<T>();
            // A type with no registered id gives Guid.Empty, and then null is returned.
            if ( panelId != Guid.Empty){
                var panelObject = Panels.GetPanel( panelId, doc);
               
                if ( panelObject == null) return null;
                if ( panelObject is Panel){
                    return (Panel)panelObject;
                }
            }
            return null;
        }
       
        /// <summary>
        /// These ids must match the ids the panel classes were registered under, or the lookup
        /// returns null.
        /// </summary>
        private static Guid GetPanelGUID<T>(){

            if ( typeof(T) == typeof(FormCamLens) ){
                return new Guid("3D489FD7-C0AF-49A8-AB87-FBA6B891D1DB");
            } else if ( typeof(T) == typeof(FormSections) ){
                return new Guid("80EA83A2-8433-4D76-A419-259AAC16BE12");
            } else {
                return Guid.Empty;
                }
        }
    }
}
