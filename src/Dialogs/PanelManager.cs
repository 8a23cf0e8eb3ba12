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
        /// Each panel class carries its id in its [Guid] attribute.
        /// </summary>
        private static Guid GetPanelGUID<T>(){

            if ( typeof(T) == typeof(FormCamLens) ){
                return FormCamLens.PanelId;
            } else if ( typeof(T) == typeof(FormSections) ){
                return FormSections.PanelId;
            } else {
                return Guid.Empty;
                }
        }
    }
}
