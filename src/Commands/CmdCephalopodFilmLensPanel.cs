using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.PlugIns;
using Rhino.UI;
using System;
using Cephalopod.Form;
using Resources=Cephalopod.Properties.Resources;



namespace Cephalopod.Commands
{

  /// <summary>
  /// Should be a Singleon.. Create a seperate singleton for each client command call
  /// </summary>
  public class CmdCephalopodFilmLensPanel : Rhino.Commands.Command
  {
    public CmdCephalopodFilmLensPanel()
    {
      RhinoApp.WriteLine("Starting Cephalopod Film Lens Panel");
      // Rhino creates each command once and the constructor keeps that object in Instance.
      Instance = this;
    }

    ///<summary>The only instance of this command.</summary>
    public static CmdCephalopodFilmLensPanel Instance { get; private set; }

    ///<returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get { return "CephLensPanel"; }
    }

    protected override Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      RhinoApp.WriteLine("Starting Run Command For Film Lens");

      // Opens the panel only when it is hidden, so running the command again does not open a
      // second copy.
      Guid panelId = FormCamLens.PanelId;
          bool visible = Panels.IsPanelVisible(panelId); 
          if ( !visible ) Panels.OpenPanel(panelId);
     
      return Result.Success;
    }
  }

  	public class CmdCephalopodSectionsPanel : Rhino.Commands.Command
  {
    public CmdCephalopodSectionsPanel()
    {
      RhinoApp.WriteLine("Starting Cephalopod Sections Panel");
        // The sections panel is registered when the command is built, per document, so it exists
        // before RunCommand tries to open it.
        Panels.RegisterPanel(PlugIn, typeof (FormSections), "Sections", Resources.ButtonIcon_40x, PanelType.PerDoc); 
      Instance = this;
    }

    ///<summary>The only instance of this command.</summary>
    public static CmdCephalopodSectionsPanel Instance { get; private set; }

    ///<returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get { return "CephSectionsPanel"; }
    }

    protected override Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      RhinoApp.WriteLine("Starting Run Command For Film Lens");

      Guid panelId = FormSections.PanelId;
   
     
          bool visible = Panels.IsPanelVisible(panelId); 
          if ( !visible ) Panels.OpenPanel(panelId);
      return Result.Success;
    }
  }
}
