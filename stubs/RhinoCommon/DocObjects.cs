// Stand-in for Rhino (RhinoCommon): document objects, their attributes and the object table, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint { None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, Light = 0x100, Annotation = 0x200, Detail = 0x8000000, ClipPlane = 0x20000000, AnyObject = 0xFFFFFFFF }

    public enum SectionLabelStyle { None, TextDotFromName, TextFromName }

    public class ObjectAttributes
    {
        public string Name { get; set; }
        public SectionLabelStyle ClippingPlaneLabelStyle { get; set; }

        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();

        internal bool SameAs(ObjectAttributes other) => Name == other.Name && ClippingPlaneLabelStyle == other.ClippingPlaneLabelStyle;
    }

    public class ModelComponent
    {
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public virtual string Name { get; }
    }

    public abstract class RhinoObject : ModelComponent
    {
        ObjectAttributes _committed = new ObjectAttributes();
        ObjectAttributes _pending;

        public RhinoDoc Document { get; internal set; }
        public abstract ObjectType ObjectType { get; }
        public abstract GeometryBase Geometry { get; }
        public bool Disposed => false;
        public bool IsDeleted { get; internal set; }
        internal bool Selected { get; set; }

        /// <summary>Editable attributes; the changes reach the document with CommitChanges.</summary>
        public ObjectAttributes Attributes
        {
            get => _pending ??= _committed.Duplicate();
            set => _pending = value.Duplicate();
        }

        public override string Name => _committed.Name;

        internal void SetCommittedAttributes(ObjectAttributes attributes) { _committed = attributes; _pending = null; }

        public int IsSelected(bool checkSubObjects) => Selected ? 2 : 0;

        /// <summary>
        /// A changed geometry replaces the object (Replace, then Delete of the old and Add of the
        /// new, same id); changed attributes fire ModifyObjectAttributes with the old and new ones.
        /// </summary>
        public bool CommitChanges()
        {
            if (Document == null || IsDeleted) return false;
            if (Geometry.Changed)
            {
                Geometry.Changed = false;
                RhinoDoc.OnReplace(this);
                RhinoDoc.OnDelete(this);
                RhinoDoc.OnAdd(this);
            }
            if (_pending != null && !_pending.SameAs(_committed))
            {
                var old = _committed;
                _committed = _pending;
                _pending = null;
                RhinoDoc.OnModifyAttributes(this, old, _committed);
            }
            return true;
        }
    }

    public class ClippingPlaneObject : RhinoObject
    {
        public ClippingPlaneObject(ClippingPlaneSurface surface) { ClippingPlaneGeometry = surface; }

        public ClippingPlaneSurface ClippingPlaneGeometry { get; }
        public override GeometryBase Geometry => ClippingPlaneGeometry;
        public override ObjectType ObjectType => ObjectType.ClipPlane;

        public bool AddClipViewport(RhinoViewport viewport, bool commit)
        {
            bool added = ClippingPlaneGeometry.AddClipViewportId(viewport.Id);
            if (commit) CommitChanges();
            return added;
        }

        public bool RemoveClipViewport(RhinoViewport viewport, bool commit)
        {
            bool removed = ClippingPlaneGeometry.RemoveClipViewportId(viewport.Id);
            if (commit) CommitChanges();
            return removed;
        }

        internal void Write(BinaryWriter writer)
        {
            var s = ClippingPlaneGeometry;
            writer.Write(Id.ToString());
            writer.Write(Attributes.Name ?? "");
            writer.Write((int)Attributes.ClippingPlaneLabelStyle);
            foreach (var v in new[] { s.Plane.Origin.X, s.Plane.Origin.Y, s.Plane.Origin.Z, s.Plane.XAxis.X, s.Plane.XAxis.Y, s.Plane.XAxis.Z,
                s.Plane.YAxis.X, s.Plane.YAxis.Y, s.Plane.YAxis.Z, s.Width, s.Height, s.PlaneDepth })
                writer.Write(v);
            writer.Write(s.PlaneDepthEnabled);
        }

        internal static ClippingPlaneObject Read(BinaryReader reader)
        {
            var id = new Guid(reader.ReadString());
            string name = reader.ReadString();
            var style = (SectionLabelStyle)reader.ReadInt32();
            var d = new double[12];
            for (int i = 0; i < d.Length; i++) d[i] = reader.ReadDouble();
            var plane = new Plane(new Point3d(d[0], d[1], d[2]), new Vector3d(d[3], d[4], d[5]), new Vector3d(d[6], d[7], d[8]));
            var surface = new ClippingPlaneSurface(plane, d[9], d[10]) { PlaneDepth = d[11], PlaneDepthEnabled = reader.ReadBoolean() };
            var obj = new ClippingPlaneObject(surface) { Id = id };
            obj.SetCommittedAttributes(new ObjectAttributes { Name = name == "" ? null : name, ClippingPlaneLabelStyle = style });
            surface.Changed = false;
            return obj;
        }
    }

    public class DetailViewObject : RhinoObject
    {
        internal DetailViewObject(RhinoViewport viewport, DetailView detail) { Viewport = viewport; DetailGeometry = detail; }

        public RhinoViewport Viewport { get; }
        public DetailView DetailGeometry { get; }
        public override GeometryBase Geometry => DetailGeometry;
        public override ObjectType ObjectType => ObjectType.Detail;

        public bool CommitViewportChanges() => true;
    }

    public class ConstructionPlane
    {
        public Plane Plane { get; set; }
    }

    public class ObjRef
    {
        readonly RhinoObject _object;
        public ObjRef(RhinoObject rhinoObject) { _object = rhinoObject; }
        public RhinoObject Object() => _object;
    }

    public class ObjectEnumeratorSettings
    {
        public bool IncludeLights { get; set; }
        public bool HiddenObjects { get; set; }
        public bool LockedObjects { get; set; } = true;
        public bool NormalObjects { get; set; } = true;
        public bool ReferenceObjects { get; set; } = true;
        public bool VisibleFilter { get; set; }
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    }

    public class RhinoObjectEventArgs : EventArgs
    {
        public RhinoObjectEventArgs(RhinoObject obj) { TheObject = obj; }
        public RhinoObject TheObject { get; }
    }

    public class RhinoReplaceObjectEventArgs : EventArgs
    {
        public RhinoReplaceObjectEventArgs(RhinoObject oldObject, RhinoObject newObject) { OldRhinoObject = oldObject; NewRhinoObject = newObject; }
        public RhinoObject OldRhinoObject { get; }
        public RhinoObject NewRhinoObject { get; }
    }

    public class RhinoObjectSelectionEventArgs : EventArgs
    {
        public RhinoObjectSelectionEventArgs(RhinoObject[] objects) { RhinoObjects = objects; }
        public RhinoObject[] RhinoObjects { get; }
    }

    public class RhinoDeselectAllObjectsEventArgs : EventArgs { }

    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        public RhinoModifyObjectAttributesEventArgs(RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes)
        {
            RhinoObject = obj;
            OldAttributes = oldAttributes;
            NewAttributes = newAttributes;
        }
        public RhinoObject RhinoObject { get; }
        public ObjectAttributes OldAttributes { get; }
        public ObjectAttributes NewAttributes { get; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> _objects = new List<RhinoObject>();
        readonly Stack<RhinoObject> _deleted = new Stack<RhinoObject>();

        internal ObjectTable(RhinoDoc doc) { Document = doc; }

        public RhinoDoc Document { get; }

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public RhinoObject Find(Guid objectId) => _objects.FirstOrDefault(o => o.Id == objectId);

        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) =>
            _objects.Where(o => (o.ObjectType & settings.ObjectTypeFilter) != 0).ToList();

        public Guid AddClippingPlane(Plane plane, double uMagnitude, double vMagnitude, IEnumerable<Guid> clippedViewportIds, ObjectAttributes attributes)
        {
            var surface = new ClippingPlaneSurface(plane, uMagnitude, vMagnitude);
            foreach (var id in clippedViewportIds) surface.AddClipViewportId(id);
            surface.Changed = false;
            var obj = new ClippingPlaneObject(surface);
            obj.SetCommittedAttributes(attributes?.Duplicate() ?? new ObjectAttributes());
            return Add(obj);
        }

        internal Guid Add(RhinoObject obj)
        {
            obj.Document = Document;
            _objects.Add(obj);
            RhinoDoc.OnAdd(obj);
            return obj.Id;
        }

        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = Find(objectId);
            if (obj == null) return false;
            _objects.Remove(obj);
            obj.IsDeleted = true;
            obj.Selected = false;
            _deleted.Push(obj);
            RhinoDoc.OnDelete(obj);
            return true;
        }

        /// <summary>Stand-in only: the host's Undo brings back the last deleted object.</summary>
        public bool UndoDelete()
        {
            if (_deleted.Count == 0) return false;
            var obj = _deleted.Pop();
            obj.IsDeleted = false;
            _objects.Add(obj);
            RhinoDoc.OnUndelete(obj);
            return true;
        }

        /// <summary>Selects or deselects an object; a change of its state fires SelectObjects or DeselectObjects.</summary>
        public bool Select(Guid objectId, bool select = true)
        {
            var obj = Find(objectId);
            if (obj == null) return false;
            if (obj.Selected != select)
            {
                obj.Selected = select;
                RhinoDoc.OnSelect(obj, select);
            }
            return true;
        }

        /// <summary>Deselects every object and fires DeselectAllObjects.</summary>
        public void UnselectAll()
        {
            foreach (var obj in _objects) obj.Selected = false;
            RhinoDoc.OnDeselectAll(Document);
        }
    }
}
