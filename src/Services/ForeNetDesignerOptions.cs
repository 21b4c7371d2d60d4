/*
 * Designer options with fixed values: an 8 by 8 grid that is shown and snapped to, plus snap
 * lines, smart tags, in-place editing, auto-showing object-bound smart tags and optimized code
 * generation, all on. UseSmartTags is the only one that can change after construction; the other
 * overrides are read-only.
 */
using System.Drawing;
using System.Windows.Forms.Design;

namespace Dorlalix.P5.Forms.Core.Services
{
    public class ForeNetDesignerOptions : DesignerOptions
    {
        bool enableInSituEditing;
        bool objectBoundSmartTagAutoShow;
        bool useOptimizedCodeGeneration;
        bool showGrid;
        bool snapToGrid;
        /// <summary>
        /// Starts empty, but the constructor always replaces it with 8 by 8.
        /// </summary>
        Size gridSize = Size.Empty;
        bool useSnapLines;
        bool useSmartTags;

        public ForeNetDesignerOptions()
        {
            gridSize = new Size(8, 8);
            showGrid = true;
            snapToGrid = true;
            useSmartTags = true;
            useSnapLines = true;
            enableInSituEditing = true;
            objectBoundSmartTagAutoShow = true;
            useOptimizedCodeGeneration = true;
        }
        public override System.Drawing.Size GridSize
        {
            get
            {
                return gridSize;
            }
        }
        public override bool ShowGrid
        {
            get
            {
                return showGrid;
            }
        }
        public override bool SnapToGrid
        {
            get
            {
                return snapToGrid;
            }
        }
        public override bool UseSmartTags
        {
            get
            {
                return useSmartTags;
            }
            // The only writable option, so smart tags can be switched off at run time.
            set
            {
                useSmartTags = value;
            }
        }
        public override bool UseSnapLines
        {
            get
            {
                return useSnapLines;
            }
        }

        public override bool EnableInSituEditing
        {
            get
            {
                return enableInSituEditing;
            }
        }

        public override bool ObjectBoundSmartTagAutoShow
        {
            get
            {
                return objectBoundSmartTagAutoShow;
            }
        }

        public override bool UseOptimizedCodeGeneration
        {
            get
            {
                return useOptimizedCodeGeneration;
            }
        }
    }
}
