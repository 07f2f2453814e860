// Stand-in for Microsoft Visio's automation interface (the host program is not on these machines).
// It keeps pages and shapes in memory, reads a stencil written as plain XML, and SaveAs writes the drawing as XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Visio
{
    public enum VisOpenSaveArgs : short { visOpenDocked = 4 }

    public class Application
    {
        public bool AutoLayout { get; set; }
        public bool Visible { get; set; }
        public Documents Documents { get; } = new Documents();
        /// <summary>
        /// Quit does nothing in this stub, whereas Visio's Quit closes the application.
        /// </summary>
        public void Quit() { }
    }

    public class ApplicationClass : Application { }

    public class Documents
    {
        /// <summary>New drawing with one default page.</summary>
        public Document Add(string template)
        {
            // The template argument is ignored in this stub, which always starts with one empty
            // page named Page-1; Visio bases the new document on the given template.
            Document document = new Document();
            document.Pages.Add().Name = "Page-1";
            return document;
        }

        /// <summary>Reads a stencil: its masters by name, each with its named sub-shapes.</summary>
        public Document OpenEx(string path, short flags)
        {
            Document stencil = new Document();
            foreach (XElement master in XElement.Load(path).Elements("master"))
                stencil.Masters.Add(new Master { Name = (string)master.Attribute("name"), Element = master });
            return stencil;
        }
    }

    public class Document
    {
        public Items<Master> Masters { get; } = new Items<Master>();
        public Pages Pages { get; } = new Pages();

        public void SaveAs(string path)
        {
            new XElement("document", Pages.List.Select(page =>
                new XElement("page", new XAttribute("name", page.Name), page.Shapes.Select(shape => shape.ToXml())))).Save(path);
        }
    }

    public abstract class Named
    {
        public string Name { get; set; }
    }

    public class Items<T> : List<T> where T : Named
    {
        public T get_ItemU(string name)
        {
            return Find(item => item.Name == name) ?? throw new ArgumentException("No item named " + name);
        }
    }

    public class Master : Named
    {
        internal XElement Element;
    }

    public class Pages : IEnumerable
    {
        internal readonly List<Page> List = new List<Page>();

        public Page Add()
        {
            Page page = new Page(this);
            List.Add(page);
            return page;
        }

        /// <summary>Enumerates a copy, so that pages can be deleted meanwhile.</summary>
        public IEnumerator GetEnumerator()
        {
            return List.ToArray().GetEnumerator();
        }
    }

    public interface IVPage
    {
        void Delete(short flags);
    }

    public class Page : IVPage
    {
        private readonly Pages pages;
        internal readonly List<Shape> Shapes = new List<Shape>();
        public string Name { get; set; }

        internal Page(Pages pages)
        {
            this.pages = pages;
        }

        public Shape Drop(Master master, double x, double y)
        {
            return Shape.Drop(Shapes, master, x, y);
        }

        public void Delete(short flags)
        {
            // The flags argument is ignored here; in Visio it chooses whether the remaining pages
            // are renumbered.
            pages.List.Remove(this);
        }
    }

    public class Shape : Named
    {
        /// <summary>
        /// Ids come from one counter across all pages in this stub, while Visio numbers shapes
        /// within each page.
        /// </summary>
        private static int lastId = 0;
        private readonly int id = ++lastId;
        private readonly string master;
        private readonly double x, y;
        private readonly List<(Cell, Cell)> glues = new List<(Cell, Cell)>();
        public Items<Shape> Shapes { get; } = new Items<Shape>();
        public string Text { get; set; }

        internal Shape(XElement element, string master, double x, double y)
        {
            Name = (string)element.Attribute("name");
            this.master = master;
            this.x = x;
            this.y = y;
            foreach (XElement subShape in element.Elements("shape"))
                Shapes.Add(new Shape(subShape, null, 0, 0));
        }

        /// <summary>Drops a new shape into this group shape.</summary>
        public Shape Drop(Master master, double x, double y)
        {
            return Drop(Shapes, master, x, y);
        }

        internal static Shape Drop(List<Shape> shapes, Master master, double x, double y)
        {
            Shape shape = new Shape(master.Element, master.Name, x, y);
            shapes.Add(shape);
            return shape;
        }

        /// <summary>
        /// Layout does nothing in this stub, whereas Visio's Shape.Layout arranges the shapes it
        /// contains.
        /// </summary>
        public void Layout() { }

        public Cell get_CellsSRC(short section, short row, short cell)
        {
            return new Cell(this, section + "," + row + "," + cell);
        }

        internal void Glue(Cell from, Cell to)
        {
            glues.Add((from, to));
        }

        internal XElement ToXml()
        {
            return new XElement("shape", new XAttribute("id", id),
                master == null ? new XAttribute("name", Name) : new XAttribute("master", master),
                new XAttribute("x", x), new XAttribute("y", y), new XAttribute("text", Text ?? ""),
                Shapes.Select(shape => shape.ToXml()),
                glues.Select(glue => new XElement("glue", new XAttribute("cell", glue.Item1.Address),
                    new XAttribute("to", glue.Item2.Shape.id), new XAttribute("toCell", glue.Item2.Address))));
        }
    }

    public class Cell
    {
        internal readonly Shape Shape;
        internal readonly string Address;

        internal Cell(Shape shape, string address)
        {
            Shape = shape;
            Address = address;
        }

        public void GlueTo(Cell target)
        {
            Shape.Glue(this, target);
        }
    }
}
