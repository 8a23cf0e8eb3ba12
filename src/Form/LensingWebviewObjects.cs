using System;
using System.Collections.Generic;

namespace Cephalopod.Form
{
    /// <summary>
    /// The data FormCamLens hands JSONSerializer for the lensing page; the property names are the
    /// ones the page reads.
    /// </summary>
    public class AspectRatioObject
    {
        public double ar { get; }
        public AspectRatioObject(double ar) { this.ar = ar; }
    }

    public class GroupPresetObject
    {
        public List<string> GroupShortNames { get; }
        public string ShortName { get; }
        public string Name { get; }
        public double[] LensLengths { get; }

        public GroupPresetObject(List<string> groupShortNames, string shortName, string name, double[] lensLengths)
        {
            GroupShortNames = groupShortNames;
            ShortName = shortName;
            Name = name;
            LensLengths = lensLengths;
        }
    }

    public class FilmGatePresetObject
    {
        public string ShortName { get; }
        public string Name { get; }
        public string[] GateShortNames { get; }
        public double Width { get; }
        public double Height { get; }

        public FilmGatePresetObject(string shortName, string name, string[] gateShortNames, double width, double height)
        {
            ShortName = shortName;
            Name = name;
            GateShortNames = gateShortNames;
            Width = width;
            Height = height;
        }
    }

    public class CurrentFilmGateObject
    {
        public string ShortName { get; }
        public string Name { get; }
        public double Width { get; }
        public double Height { get; }

        public CurrentFilmGateObject(string shortName, string name, double width, double height)
        {
            ShortName = shortName;
            Name = name;
            Width = width;
            Height = height;
        }
    }

    public class SavedViewObject
    {
        public Guid Id { get; }
        public string Name { get; }
        public string Gate { get; }
        public double FocalLength { get; }
        public bool NewView { get; }

        public SavedViewObject(Guid id, string name, string gate, double focalLength, bool newView)
        {
            Id = id;
            Name = name;
            Gate = gate;
            FocalLength = focalLength;
            NewView = newView;
        }
    }

    public class Enabled
    {
        public bool LensingInterfaceEnabled { get; }
        public Enabled(bool lensingInterfaceEnabled) { LensingInterfaceEnabled = lensingInterfaceEnabled; }
    }
}
