/*
 * Loads LibraGH.dll from the executable's folder and lists the plugin: its assembly info, then
 * every concrete document object type that has a parameterless constructor, grouped by
 * subcategory. It then wires one definition on a fresh document: a square domain and two forces
 * into Build Model, four rule components into a policy, both into Apply Transformation Policy, and
 * that into Model Metrics (text). The document is solved once, the rule components are given extra
 * persistent data, and it is solved again. A simulated double click on the apply component is
 * followed by a third solution. Runtime messages and the metrics report are printed, and the exit
 * code is 0 only when a report exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace LibraGH.Example
{
    /// <summary>
    /// Does Grasshopper's part: loads LibraGH.dll as Grasshopper does, lays out one definition on a
    /// document, solves it and prints the library, the components, the messages and the metrics.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LibraGH.dll"));
            // Single throws unless exactly one type in the assembly derives from GH_AssemblyInfo.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(assembly.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine($"{info.Name} {info.Version}: {info.Description}");

            // These instances are made only to read their names and subcategories; none of them is
            // added to the document.
            var objects = assembly.GetTypes()
                .Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (IGH_DocumentObject)Activator.CreateInstance(t)).ToList();
            // Subcategories are sorted by key and the names within each one alphabetically, so the
            // listing is stable from run to run.
            foreach (var category in objects.GroupBy(o => o.SubCategory).OrderBy(g => g.Key))
            {
                Console.WriteLine($"  {category.Key}: {string.Join(", ", category.Select(o => o.Name).OrderBy(n => n))}");
            }

            var doc = new GH_Document();
            // Code that reaches the document through Instances.ActiveCanvas finds this one.
            Instances.ActiveCanvas.Document = doc;
            // Builds a fresh instance of the type whose display name matches; First throws when no
            // listed object has that name.
            IGH_Component Add(string name)
            {
                var component = (IGH_Component)Activator.CreateInstance(objects.First(o => o.Name == name).GetType());
                doc.AddObject(component, false);
                return component;
            }
            var domain = Add("Construct Domain");
            // A closed 10 × 10 square on the XY plane; the first point is repeated to close it.
            var square = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0) });
            ((Param_Curve)domain.Params.Input[0]).SetPersistentData(square.ToPolylineCurve());
            var build = Add("Build Model");
            build.Params.Input[0].AddSource(domain.Params.Output[0]);
            ((Param_Line)build.Params.Input[1]).SetPersistentData(new Line(new Point3d(2, 5, 0), new Point3d(4, 5, 0)), new Line(new Point3d(8, 5, 0), new Point3d(6, 5, 0)));
            var policy = Add("Construct Transformation Policy");
            var rules = new[] { "Construct Force Selection Rule", "Construct Node Placement Rule", "Construct Force Indeterminacies Rule", "Construct Transformation Constraint" };
            var ruleComponents = rules.Select(Add).ToList();
            // Rule i feeds policy input i + 1; policy input 0 stays unwired.
            for (int i = 0; i < rules.Length; i++)
            {
                policy.Params.Input[i + 1].AddSource(ruleComponents[i].Params.Output[0]);
            }
            var apply = Add("Apply Transformation Policy");
            // Apply input 0 is left unset; the model goes to input 1 and the policy to input 2.
            apply.Params.Input[1].AddSource(build.Params.Output[0]);
            apply.Params.Input[2].AddSource(policy.Params.Output[0]);
            var metrics = Add("Model Metrics (text)");
            metrics.Params.Input[0].AddSource(apply.Params.Output[0]);
            doc.NewSolution(false);
            // The Random force indeterminacies rule has grown its Seed and Absolute inputs, the
            // bounded bar lengths constraint its Min and Max: feed them.
            ((Param_Integer)ruleComponents[2].Params.Input[1]).SetPersistentData(1);
            ((Param_Number)ruleComponents[2].Params.Input[2]).SetPersistentData(0.0);
            ((Param_Number)ruleComponents[3].Params.Input[1]).SetPersistentData(0.5);
            ((Param_Number)ruleComponents[3].Params.Input[2]).SetPersistentData(5.0);
            // The second solution recomputes the definition with the values just set.
            doc.NewSolution(false);

            // Run on: a double click on the component's button, as a user does on the canvas.
            apply.Attributes.PerformLayout();
            var bounds = apply.Attributes.Bounds;
            // The click lands centred horizontally and 15 units above the bottom edge of the
            // laid-out bounds, with the left button and a click count of 2.
            apply.Attributes.RespondToMouseDown(new GH_Canvas(), new GH_CanvasMouseEvent(new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - 15), MouseButtons.Left, 2));
            doc.NewSolution(false);

            // Only active objects carry runtime messages. Each one is printed in the order errors,
            // warnings, remarks.
            foreach (var component in doc.Objects.OfType<IGH_ActiveObject>())
            {
                foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                {
                    foreach (string message in component.RuntimeMessages(level))
                    {
                        Console.WriteLine($"{component.Name} ({level}): {message}");
                    }
                }
            }
            // AllData(true) skips null items, so report is null only when the output holds no
            // data.
            var report = metrics.Params.Output[0].VolatileData.AllData(true).FirstOrDefault();
            Console.WriteLine(report == null ? "No metrics report." : report.ToString());
            return report == null ? 1 : 0;
        }
    }
}
