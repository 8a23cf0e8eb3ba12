using Cephalopod.CamLens;
using Cephalopod.Presets;
using Cephalopod.Sections;
using Eto.Forms;
using Microsoft.Win32;
using Rhino;
using Rhino.UI;
using System;
using System.IO;
using System.Numerics;

namespace Cephalopod.Form
{
    // This class looks up the dockable panels of the plugin.
    internal class PanelManager
    {
        public PanelManager() { }

        /// <summary>
        /// Get a specific Dockable Panel.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Panel GetPanel<T>()
        {
            // Get Current File
            var doc = RhinoDoc.ActiveDoc;

            // Get id for specified C# class that represents the panel
            var panelId = GetPanelGUID<T>();
            if (panelId != Guid.Empty)
            {
                var panel = Panels.GetPanel(panelId, doc);
                if (panel == null)
                    return null;
                if (panel is Panel)
                    return (Panel)panel;
            }

            return null;
        }

        /// <summary>
        /// Get Guid based on input type to the function GetPanel()
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private static Guid GetPanelGUID<T>()
        {
            // Each panel class carries its id in its [Guid] attribute.
            if (typeof(T) == typeof(FormCamLens))
                return FormCamLens.PanelId;

            if (typeof(T) == typeof(FormSections))
                return FormSections.PanelId;

            return Guid.Empty;
        }
    }
}
