// Stand-in for the text-editor control library: not the real library. A plain text box that
// edits its text, can be read-only and reports changes, with XML folds computed from the
// elements of the text. Only the members the program calls are here.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// In this stub TextEditor derives from the WPF TextBox, unlike AvalonEdit, where it is a
    /// Control that draws its own text area; here the text, read-only state and change events come
    /// from TextBox.
    /// </summary>
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextArea = new TextArea(this);
        }

        public TextArea TextArea { get; private set; }

        public TextDocument Document
        {
            get { return TextArea.Document; }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        internal TextArea(TextEditor editor)
        {
            Document = new TextDocument(editor);
        }

        public TextDocument Document { get; private set; }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The editor's text.
    /// </summary>
    public class TextDocument
    {
        private readonly TextEditor _editor;

        internal TextDocument(TextEditor editor)
        {
            _editor = editor;
        }

        public string Text
        {
            get { return _editor.Text; }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingSection
    {
        public int StartOffset { get; internal set; }
        public int EndOffset { get; internal set; }
        public string Title { get; internal set; }
    }

    public class FoldingManager
    {
        private readonly List<FoldingSection> _foldings = new List<FoldingSection>();

        public static FoldingManager Install(TextArea textArea)
        {
            // This stub ignores textArea and returns a manager attached to nothing, unlike
            // AvalonEdit, which installs folding into the text area so that folds show in the
            // editor.
            return new FoldingManager();
        }

        public IEnumerable<FoldingSection> AllFoldings
        {
            get { return _foldings; }
        }

        internal void UpdateFoldings(List<FoldingSection> foldings)
        {
            _foldings.Clear();
            _foldings.AddRange(foldings);
        }
    }

    /// <summary>
    /// One fold per element that spans more than one line, from its start tag to the end of its
    /// end tag. Text that is not well-formed XML keeps the folds it had.
    /// </summary>
    public class XmlFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            string text = document.Text ?? string.Empty;
            int[] lineStarts = LineStarts(text);
            var foldings = new List<FoldingSection>();
            var open = new Stack<FoldingSection>();
            try
            {
                using (var reader = XmlReader.Create(new System.IO.StringReader(text), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    var info = (IXmlLineInfo)reader;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // The reader's position is just after '<'.
                            int start = Offset(lineStarts, info.LineNumber, info.LinePosition) - 1;
                            if (!reader.IsEmptyElement)
                            {
                                open.Push(new FoldingSection { StartOffset = start, Title = "<" + reader.Name + ">" });
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            FoldingSection section = open.Pop();
                            int end = text.IndexOf('>', Offset(lineStarts, info.LineNumber, info.LinePosition)) + 1;
                            section.EndOffset = end;
                            if (text.IndexOf('\n', section.StartOffset, end - section.StartOffset) >= 0)
                            {
                                foldings.Add(section);
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
                return;
            }
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            manager.UpdateFoldings(foldings);
        }

        private static int[] LineStarts(string text)
        {
            var starts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    starts.Add(i + 1);
                }
            }
            return starts.ToArray();
        }

        private static int Offset(int[] lineStarts, int line, int position)
        {
            return lineStarts[line - 1] + position - 1;
        }
    }
}
