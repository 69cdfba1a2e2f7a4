/*
 * Exercises the extension's Lisp functions end to end against a drawing, calling each by its
 * registered name and checking returned values, the objects created and the printed messages.
 * Calls go through Call, or through Run when the printed text matters. Run captures Console
 * output, and AssertRejected and AssertVolumes build on it and on the shapes of the results.
 * Square builds the argument list of a surface plus a four-corner polygon, which the bordered and
 * bounded volume functions take.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Example;
using Xunit;
using static Example.Host;

// The host's active document is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace C3dSurfaceLispExtension_v6.Tests
{
    public class LispFunctionsTests
    {
        /// <summary>
        /// xUnit constructs the class anew for each test, so every test gets its own drawing from
        /// NewDrawing and names created in one test never clash in another.
        /// </summary>
        private readonly Drawing _drawing = NewDrawing();

        /// <summary>
        /// Opens for read, skipping erased objects and without forcing locked layers; the cast
        /// makes a wrong object type fail the test with an InvalidCastException.
        /// </summary>
        private static T Open<T>(ObjectId id) where T : DBObject => (T)id.Open(OpenMode.ForRead, false, false);

        // The result and what the function wrote on the command line.
        private static (object Result, string Output) Run(string name, params TypedValue[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            // The previous writer is kept so finally can restore it even when the call throws;
            // otherwise later tests would keep writing into this buffer.
            Console.SetOut(output);
            try
            {
                // The buffer is read before finally restores the console, so it holds everything
                // the call printed.
                return (Call(name, args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// A rejected call returns null rather than throwing, and the message only needs to appear
        /// somewhere in the output.
        /// </summary>
        private static void AssertRejected(string message, string name, params TypedValue[] args)
        {
            var (result, output) = Run(name, args);
            Assert.Null(result);
            Assert.Contains(message, output);
        }

        /// <summary>
        /// Expects a three-item buffer ordered cut, fill, net, compared to six decimal places; in
        /// every expectation here net is fill minus cut, e.g. 225 - 25 = 200.
        /// </summary>
        private static void AssertVolumes(object result, double cut, double fill, double net)
        {
            var volumes = ((ResultBuffer)result).AsArray().Select(v => (double)v.Value).ToArray();
            Assert.Equal(3, volumes.Length);
            Assert.Equal(cut, volumes[0], 6);
            Assert.Equal(fill, volumes[1], 6);
            Assert.Equal(net, volumes[2], 6);
        }

        /// <summary>
        /// Corners run (min,min), (max,min), (max,max), (min,max) between the list markers, so
        /// Square(s, 5, 15) gives a 10 by 10 square.
        /// </summary>
        private static TypedValue[] Square(ObjectId surface, double min, double max) => new[]
        {
            Id(surface), List(true), Point(min, min), Point(max, min), Point(max, max), Point(min, max), List(false)
        };

        [Fact]
        public void CreatesVolumeSurfaceThroughBothFunctions()
        {
            // The plain name returns the surface name, while the C3DSurface_ variant returns its
            // ObjectId.
            Assert.Equal("Vol", Call("CreateTinVolumeSurface", _drawing.VolumeArguments("Vol")));

            var id = (ObjectId)Call("C3DSurface_CreateTinVolumeSurface", _drawing.VolumeArguments("EG"));
            var surface = Open<TinVolumeSurface>(id);
            // Asking for EG yields EG(1), a numbered suffix for a name already in use.
            Assert.Equal("EG(1)", surface.Name);
            Assert.Equal(Open<LayerTable>(_drawing.Database.LayerTableId)["Volumes"], surface.LayerId);
            Assert.Equal(CivilDocument.GetCivilDocument(_drawing.Database).Styles.SurfaceStyles["Volume"], surface.StyleId);
            var volumes = surface.GetVolumeProperties();
            // Cut 25 and fill 225 are the same figures GivesBorderedVolumes gets back with a 0..20
            // square.
            Assert.Equal(25, volumes.UnadjustedCutVolume, 6);
            Assert.Equal(225, volumes.UnadjustedFillVolume, 6);

            // With a TIN named Vol{0} already present, the clash is suffixed too and the braces
            // stay literal instead of acting as a format placeholder.
            Tin(_drawing.Database, "Vol{0}", 0, 0);
            Assert.Equal("Vol{0}(1)", Call("CreateTinVolumeSurface", _drawing.VolumeArguments("Vol{0}")));
        }

        [Fact]
        public void AddsAndRemovesAnnotativeState()
        {
            var entities = new[] { _drawing.Border, _drawing.Eg };
            // BD_AddAnnotation takes ids as separate arguments, while BD_RemoveAnnotation below
            // accepts them wrapped in one list.
            Assert.Equal(true, Call("BD_AddAnnotation", Id(entities[0]), Id(entities[1])));
            Assert.All(entities, id => Assert.Equal(AnnotativeStates.True, Open<Entity>(id).Annotative));

            Assert.Equal(true, Call("BD_RemoveAnnotation", List(true), Id(entities[0]), Id(entities[1]), List(false)));
            Assert.All(entities, id => Assert.Equal(AnnotativeStates.False, Open<Entity>(id).Annotative));

            var (result, output) = Run("BD_AddAnnotation", Id(entities[0]), Text("EG"));
            Assert.Equal(false, result);
            Assert.Contains("Entity is invalid!", output);
            // The valid first entity stays non-annotative, so the arguments are checked before any
            // entity is changed.
            Assert.Equal(AnnotativeStates.False, Open<Entity>(entities[0]).Annotative);
            Assert.Contains("Wrong arguments for function.", Run("BD_RemoveAnnotation").Output);
        }

        [Fact]
        public void RejectsWrongArguments()
        {
            // Each case hits a different check: no arguments, one argument, an extra trailing
            // text, an Int16 in place of the name, and Border where a base TIN belongs.
            AssertRejected("Wrong arguments for function.", "CreateTinVolumeSurface");
            AssertRejected("Not enough argument(s).", "CreateTinVolumeSurface", Text("Vol"));
            AssertRejected("Too many arguments.", "C3DSurface_CreateTinVolumeSurface", _drawing.VolumeArguments("Vol", Text("x")));
            // The message reports the offending value and its type, here 5 and Int16.
            AssertRejected("Type of 5 must be string but Type = Int16", "CreateTinVolumeSurface",
                new[] { new TypedValue((int)LispDataType.Int16, (short)5) }.Concat(_drawing.VolumeArguments("Vol").Skip(1)).ToArray());
            AssertRejected("Base Tin entity is invalid!", "CreateTinVolumeSurface",
                Text("Vol"), Text("Volumes"), Text("Volume"), Id(_drawing.Border), Id(_drawing.Fg));
        }

        [Fact]
        public void CreatesBorderedVolumeSurface()
        {
            var result = ((ResultBuffer)Call("C3DSurface_CreateBorderedTinVolumeSurface",
                _drawing.VolumeArguments("Vol", List(true), Id(_drawing.Border), List(false)))).AsArray();
            // Five items come back; items 1 to 3 must be valid ObjectIds, and item 1 is the volume
            // surface.
            Assert.Equal(5, result.Length);
            Assert.True(result.Skip(1).Take(3).All(v => ((ObjectId)v.Value).IsValid));
            var volumes = Open<TinVolumeSurface>((ObjectId)result[1].Value).GetVolumeProperties();
            // Inside Border the volume is fill only, 50, the same figures the 5..15 square gives
            // in GivesBorderedVolumes.
            Assert.Equal(0, volumes.UnadjustedCutVolume, 6);
            Assert.Equal(50, volumes.UnadjustedFillVolume, 6);
            Assert.Equal(50, volumes.UnadjustedNetVolume, 6);

            // Adding this overlapping curve to the border list raises fill from 50 to 112.5.
            var overlapping = Rectangle(_drawing.Database, 10, 5, 20, 15, true);
            result = ((ResultBuffer)Call("C3DSurface_CreateBorderedTinVolumeSurface",
                _drawing.VolumeArguments("Vol", List(true), Id(_drawing.Border), Id(overlapping), List(false)))).AsArray();
            Assert.Equal(112.5, Open<TinVolumeSurface>((ObjectId)result[1].Value).GetVolumeProperties().UnadjustedFillVolume, 6);

            // A curve built with the last flag false is refused as a border.
            var open = Rectangle(_drawing.Database, 5, 5, 15, 15, false);
            AssertRejected("One of border curves is invalid!", "C3DSurface_CreateBorderedTinVolumeSurface",
                _drawing.VolumeArguments("Vol", List(true), Id(open), List(false)));
            // A bare id where the border list belongs fails the type check.
            AssertRejected("must be List", "C3DSurface_CreateBorderedTinVolumeSurface", _drawing.VolumeArguments("Vol", Id(_drawing.Border)));
        }

        [Fact]
        public void GivesBorderedVolumes()
        {
            var whole = (ObjectId)Call("C3DSurface_CreateTinVolumeSurface", _drawing.VolumeArguments("Vol"));
            AssertVolumes(Call("C3DSurface_GetBorderedVolumes", Square(whole, 0, 20)), 25, 225, 200);
            var inner = (ObjectId)Call("C3DSurface_CreateTinVolumeSurface", _drawing.VolumeArguments("Vol"));
            AssertVolumes(Call("C3DSurface_GetBorderedVolumes", Square(inner, 5, 15)), 0, 50, 50);
            // A text item among the corners is refused as a point.
            AssertRejected("Wrong point!", "C3DSurface_GetBorderedVolumes",
                Id(inner), List(true), Point(0, 0), Point(20, 0), Text("p"), Point(0, 20), List(false));
        }

        [Fact]
        public void GivesBoundedVolumesAgainstElevationZero()
        {
            // Over the 0..10 square the figures are fill only, 1000, so net equals fill.
            AssertVolumes(Call("C3DSurface_GetBoundedVolumes", Square(_drawing.Fg, 0, 10)), 0, 1000, 1000);
        }

        [Fact]
        public void DrawsZeroContour()
        {
            var volume = (ObjectId)Call("C3DSurface_CreateTinVolumeSurface", _drawing.VolumeArguments("Vol"));
            var lines = ((ResultBuffer)Call("C3DSurface_GetTinVolumeSurfaceZeroContour", Id(volume)))
                .Select(v => Open<Line>((ObjectId)v.Value)).ToList();
            // Every zero-contour line lies on x = 5; together they span y from 0 to 20 and their
            // lengths sum to 20.
            Assert.All(lines, line => Assert.Equal((5.0, 5.0), (line.StartPoint.X, line.EndPoint.X)));
            var ys = lines.SelectMany(line => new[] { line.StartPoint.Y, line.EndPoint.Y }).ToList();
            Assert.Equal(0, ys.Min(), 6);
            Assert.Equal(20, ys.Max(), 6);
            Assert.Equal(20, lines.Sum(line => Math.Abs(line.EndPoint.Y - line.StartPoint.Y)), 6);
            var styles = CivilDocument.GetCivilDocument(_drawing.Database).Styles.SurfaceStyles;
            Assert.Equal(styles["Volume"], Open<TinVolumeSurface>(volume).StyleId);
            // Only the Volume style exists, so drawing the contour adds no surface style.
            Assert.Equal(1, styles.Count);

            var above = Tin(_drawing.Database, "Above", 12, 0);
            var noZero = (ObjectId)Call("C3DSurface_CreateTinVolumeSurface",
                Text("Vol"), Text("Volumes"), Text("Volume"), Id(_drawing.Eg), Id(above));
            // Against the Above TIN no zero contour is found, and the buffer comes back empty
            // rather than null.
            Assert.Empty((ResultBuffer)Call("C3DSurface_GetTinVolumeSurfaceZeroContour", Id(noZero)));
            // A TIN that is not a volume surface is refused.
            AssertRejected("Tin volume surface is invalid!", "C3DSurface_GetTinVolumeSurfaceZeroContour", Id(_drawing.Eg));
        }
    }
}
