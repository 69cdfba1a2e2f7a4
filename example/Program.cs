/*
 * Runs the plug-in's LISP functions in turn against one in-memory drawing and prints each call
 * with its result. The volume surface id returned by the third call feeds the zero-contour and
 * bordered-volume calls after it, so the order of the calls matters.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using static Example.Host;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var drawing = NewDrawing();
            Show("CreateTinVolumeSurface", drawing.VolumeArguments("Vol"));
            Show("CreateTinVolumeSurface", drawing.VolumeArguments("EG"));
            // The cast assumes the call hands back an ObjectId. Any other result, a null one
            // included, throws here.
            var volume = (ObjectId)Show("C3DSurface_CreateTinVolumeSurface", drawing.VolumeArguments("Vol"));
            Show("C3DSurface_GetTinVolumeSurfaceZeroContour", Id(volume));
            Show("C3DSurface_CreateBorderedTinVolumeSurface", drawing.VolumeArguments("Bordered", List(true), Id(drawing.Border), List(false)));
            // The ring is left open, with its last point unequal to the first. It covers the whole
            // 0..20 square under both TIN surfaces.
            var square = new[] { List(true), Point(0, 0), Point(20, 0), Point(20, 20), Point(0, 20), List(false) };
            Show("C3DSurface_GetBorderedVolumes", new[] { Id(volume) }.Concat(square).ToArray());
            Show("C3DSurface_GetBoundedVolumes", new[] { Id(drawing.Fg) }.Concat(square).ToArray());
            Show("BD_AddAnnotation", Id(drawing.Border), Id(drawing.Eg));
            // The same two entities as in the call above, this time wrapped in one list, which
            // SetAnnotation strips before reading the names.
            Show("BD_RemoveAnnotation", List(true), Id(drawing.Border), Id(drawing.Eg), List(false));
        }
    }
}
