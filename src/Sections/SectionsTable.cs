/*
 * Keeps one in-memory DataTable of clipping plane objects, keyed by object id, with each plane's
 * name and depth. Columns are built from the ColumnId enum, and each column is typed by its
 * ColumnTypeAttribute. Rows are filled from the active document's clipping planes or added one at
 * a time. Lookups return the live document objects found by the stored ids. The table is a single
 * instance created lazily on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Data;
using System.Reflection;

namespace Cephalopod.Sections
{
    public sealed class SectionsTable
    {
        private static readonly object lockObject = new object();
        private static SectionsTable _instance = null;

        private SectionsTable()
        {
            // Example: ColumnId.Depth becomes a column named Depth of type double, taken from its
            // attribute.
            foreach (ColumnId id in Enum.GetValues(typeof(ColumnId)))
            {
                Type dataType = GetColumnType(id);
                ClippingTable.Columns.Add(id.ToString(), dataType);
            }

            // The Guid primary key makes Rows.Find work by id and rejects a second row with the
            // same id.
            ClippingTable.PrimaryKey = new DataColumn[] { ClippingTable.Columns[ColumnId.Guid.ToString()]};
        }

        public static SectionsTable Instance
        {
            get
            {
                // Same double-checked locking: one instance, created on first use.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new SectionsTable();
                        }
                    }
                }
                return _instance;
            }
        }

        DataTable ClippingTable = new DataTable("ClippingPlaneTable");

        public void GetAllClippingPlanesFromCurrentDoc()
        {
            if (RhinoDoc.ActiveDoc == null) return;

            var settings = new ObjectEnumeratorSettings();
            settings.IncludeLights = false;
            // Hidden, locked and reference clipping planes are collected as well as normal ones,
            // with no visibility filter; lights are left out.
            settings.HiddenObjects = true;
            settings.LockedObjects = true;
            settings.NormalObjects = true;
            settings.ReferenceObjects = true;
            settings.VisibleFilter = false;
            settings.ObjectTypeFilter = Rhino.DocObjects.ObjectType.ClipPlane;
            var rhinoObjects = RhinoDoc.ActiveDoc.Objects.GetObjectList(settings).ToArray();

            // A document without clipping planes returns early; planes already in the table are
            // skipped by AddClippingPlaneToTable.
            if (rhinoObjects != null && rhinoObjects.Length < 1) return;

            foreach (RhinoObject rhinoObj in rhinoObjects)
            {
                var clippingPlaneObj = rhinoObj as ClippingPlaneObject;

                AddClippingPlaneToTable(clippingPlaneObj);
            }
        }

        public void AddClippingPlaneToTable(ClippingPlaneObject clippingPlane)
        {
            // Without this check a duplicate id would violate the primary key and Rows.Add would
            // throw.
            if (CheckGuidExistsInTable(clippingPlane.Id)) return;

            double depth;

            // A plane with depth disabled is stored with depth 0.
            if (clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled)
            {
                depth = clippingPlane.ClippingPlaneGeometry.PlaneDepth;
            }
            else
            {
                depth = 0;
            }

            DataRow row = ClippingTable.NewRow();
            row[ColumnId.Guid.ToString()] = clippingPlane.Id;
            row[ColumnId.Name.ToString()] = clippingPlane.Attributes.Name;
            row[ColumnId.Depth.ToString()] = depth;

            ClippingTable.Rows.Add(row);
        }

        public bool RemoveClippingPlaneFromTable(ClippingPlaneObject clippingPlane)
        {
            DataRow row = ClippingTable.Rows.Find(clippingPlane.Id);

            if (row != null)
            {
                ClippingTable.Rows.Remove(row);
                return true;
            }
            return false;
        }

        public void ClearTable()
        {
            ClippingTable.Clear();
        }

        public ClippingPlaneObject[] GetClippingPlaneObjectById(Guid ObjectId)
        {
            Rhino.RhinoApp.WriteLine("Getting Clipping By Id");

            var list = new List<ClippingPlaneObject>();

            // The filter compares the Guid column with the id's text. With the primary key, at
            // most one row matches, so the result has zero or one element.
            var matchingRows = ClippingTable.Select("Guid = '" + ObjectId.ToString() + "'");
            foreach (DataRow row in matchingRows)
            {
                // The object is looked up by id again in the active document; a row whose object
                // was deleted or is not a clipping plane adds nothing.
                RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(ObjectId);
                
                if (rhinoObject != null && rhinoObject is ClippingPlaneObject)
                {
                    var clippingPlaneObject = rhinoObject as ClippingPlaneObject;
                    if (clippingPlaneObject != null)
                    {
                        list.Add(clippingPlaneObject);
                    }
                }
            }

            return list.ToArray();
        }

        public ClippingPlaneObject[] GetAllClippingPlaneObjects()
        {

            var list = new List<ClippingPlaneObject>();

            var matchingRows = ClippingTable.Select();
            foreach (DataRow row in matchingRows)
            {
                // Rows whose id no longer finds a clipping plane in the active document are
                // skipped.
                RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find((Guid)row[ColumnId.Guid.ToString()]);

                if (rhinoObject != null && rhinoObject is ClippingPlaneObject)
                {
                    list.Add(rhinoObject as ClippingPlaneObject);
                }
            }

            return list.ToArray();
        }

        public Guid[] GetAllClippingGuids()
        {

            var list = new List<Guid>();

            var matchingRows = ClippingTable.Select();
            foreach (DataRow row in matchingRows)
            {
                list.Add((Guid)row[ColumnId.Guid.ToString()]);
            }

            return list.ToArray();
        }

        public double GetDepth(Guid clipGuid)
        {
            // The id must be in the table, because Find returns null for an unknown id.
            DataRow row = ClippingTable.Rows.Find(clipGuid);
            var depth = (double)row[ColumnId.Depth.ToString()];

            return depth;
        }

        public void SetDepth(Guid clipGuid, double depth)
        {
            DataRow row = ClippingTable.Rows.Find(clipGuid);

            // The new depth changes only the table, not the clipping plane object.
            row[ColumnId.Depth.ToString()] = depth;
        }

        public bool CheckGuidExistsInTable(Guid guid)
        {
            DataRow row = ClippingTable.Rows.Find(guid);

            if (row != null)
            {
                return true;
            }
            return false;
        }

        private enum ColumnId {
            [ColumnTypeAttribute(typeof(Guid))]
            Guid,
            [ColumnTypeAttribute(typeof(string))]
            Name,
            [ColumnTypeAttribute(typeof(double))]
            Depth,
        }

        private class ColumnTypeAttribute : Attribute
        {
            public Type Type { get; }

            public ColumnTypeAttribute(Type type)
            {
                Type = type;
            }
        }
        private Type GetColumnType(ColumnId columnId)
        {
            // Each ColumnId member must carry a ColumnTypeAttribute; the attribute's Type is read
            // from the enum member by name.
            MemberInfo[] memInfo = typeof(ColumnId).GetMember(columnId.ToString());
            ColumnTypeAttribute attr = (ColumnTypeAttribute)Attribute.GetCustomAttribute(memInfo[0], typeof(ColumnTypeAttribute));
            return attr.Type;
        }

    }
}
