/*
 * Part of the stand-in for Visual Studio, which cannot run here: the text of one document, kept in
 * one buffer with \r\n line ends, with the points and the selection that move with its edits as
 * they do in the editor. Lines and columns start at 1.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EnvDTE;

namespace RegionsHost
{
	/// <summary>
	/// A document's text and every live point in it.
	/// </summary>
	public class TextBuffer
	{
		private List<BufferPoint> _points = new List<BufferPoint>();

		public TextBuffer(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }

		/// <summary>
		/// Raised after each edit with the first and the last line it touched.
		/// </summary>
		public event Action<int, int> LinesChanged;

		public int LineCount
		{
			get { return LineOf(Text.Length); }
		}

		public int LineOf(int offset)
		{
			int line = 1;
			for (int at = Text.IndexOf("\r\n"); at >= 0 && at < offset; at = Text.IndexOf("\r\n", at + 2))
				line++;
			return line;
		}

		public int LineStart(int line)
		{
			int offset = 0;
			for (int i = 1; i < line; i++)
				offset = Text.IndexOf("\r\n", offset) + 2;
			return offset;
		}

		public int LineEnd(int line)
		{
			int end = Text.IndexOf("\r\n", LineStart(line));
			return end < 0 ? Text.Length : end;
		}

		public void Track(BufferPoint point)
		{
			_points.Add(point);
		}

		/// <summary>
		/// Points after offset move with the text; a point at offset moves only when it is the
		/// start of a range, so that the text goes before it. The text's line ends become \r\n, the
		/// buffer's one kind; returns the length inserted.
		/// </summary>
		public int Insert(int offset, string text)
		{
			text = Regex.Replace(text, "\r\n|\r|\n", "\r\n");
			Text = Text.Insert(offset, text);
			foreach (BufferPoint point in _points)
			{
				if (point.Offset > offset || (point.Offset == offset && point.MovesWithInsert))
					point.Offset += text.Length;
			}
			OnLinesChanged(offset, offset + text.Length);
			return text.Length;
		}

		public void Remove(int offset, int length)
		{
			Text = Text.Remove(offset, length);
			foreach (BufferPoint point in _points)
			{
				if (point.Offset > offset)
					point.Offset = Math.Max(offset, point.Offset - length);
			}
			OnLinesChanged(offset, offset);
		}

		private void OnLinesChanged(int start, int end)
		{
			if (LinesChanged != null)
				LinesChanged(LineOf(start), LineOf(end));
		}
	}

	/// <summary>
	/// A live place in the buffer; passes for TextPoint, VirtualPoint and EditPoint.
	/// </summary>
	public class BufferPoint
	{
		private TextBuffer _buffer;

		public BufferPoint(TextBuffer buffer, int offset, bool movesWithInsert)
		{
			_buffer = buffer;
			Offset = offset;
			MovesWithInsert = movesWithInsert;
			buffer.Track(this);
		}

		public int Offset;
		public bool MovesWithInsert;

		public EditPoint Proxy
		{
			get { return StandIn.Of<EditPoint>(this, typeof(VirtualPoint), typeof(TextPoint)); }
		}

		public int Line
		{
			get { return _buffer.LineOf(Offset); }
		}

		public bool AtStartOfLine
		{
			get { return Offset == _buffer.LineStart(Line); }
		}

		public EditPoint CreateEditPoint()
		{
			return new BufferPoint(_buffer, Offset, false).Proxy;
		}

		public void LineUp(int count)
		{
			MoveToLine(Math.Max(1, Line - count));
		}

		public void LineDown(int count)
		{
			MoveToLine(Math.Min(_buffer.LineCount, Line + count));
		}

		private void MoveToLine(int line)
		{
			int column = Offset - _buffer.LineStart(Line);
			Offset = Math.Min(_buffer.LineStart(line) + column, _buffer.LineEnd(line));
		}

		/// <summary>
		/// The text of lines start to exclusiveEnd - 1, without the last line's break.
		/// </summary>
		public string GetLines(int start, int exclusiveEnd)
		{
			int from = _buffer.LineStart(start);
			return _buffer.Text.Substring(from, _buffer.LineEnd(exclusiveEnd - 1) - from);
		}

		public void Insert(string text)
		{
			int at = Offset;
			Offset = at + _buffer.Insert(at, text);
		}

		/// <summary>
		/// Plain text search from this point down; this point moves to the match and endPoint is
		/// set at its end.
		/// </summary>
		public bool FindPattern(string pattern, int options, ref EditPoint endPoint, ref TextRanges tags)
		{
			StringComparison comparison = (options & (int)vsFindOptions.vsFindOptionsMatchCase) != 0 ?
				StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			int found = _buffer.Text.IndexOf(pattern, Offset, comparison);
			if (found < 0)
				return false;

			Offset = found;
			endPoint = new BufferPoint(_buffer, found + pattern.Length, false).Proxy;
			return true;
		}

		public void EndOfLine()
		{
			Offset = _buffer.LineEnd(Line);
		}

		public void MoveToLineAndOffset(int line, int offset)
		{
			if (line < 1 || line > _buffer.LineCount)
				throw new ArgumentException("No line " + line);
			Offset = Math.Min(_buffer.LineStart(line) + offset - 1, _buffer.LineEnd(line));
		}
	}

	/// <summary>
	/// The document's selection, from TopPoint to BottomPoint; passes for TextSelection.
	/// </summary>
	public class EditorSelection
	{
		private TextBuffer _buffer;
		private BufferPoint _top;
		private BufferPoint _bottom;

		public EditorSelection(TextBuffer buffer, int top, int bottom)
		{
			_buffer = buffer;
			_top = new BufferPoint(buffer, top, true);
			_bottom = new BufferPoint(buffer, bottom, false);
		}

		public string Text
		{
			get { return _buffer.Text.Substring(_top.Offset, _bottom.Offset - _top.Offset); }
		}

		public VirtualPoint TopPoint
		{
			get { return (VirtualPoint)_top.Proxy; }
		}

		public VirtualPoint BottomPoint
		{
			get { return (VirtualPoint)_bottom.Proxy; }
		}

		public int TopLine
		{
			get { return _top.Line; }
		}

		public int BottomLine
		{
			get { return _bottom.Line; }
		}

		public TextRanges TextRanges
		{
			get { return StandIn.Of<TextRanges>(new object()); }
		}

		/// <summary>
		/// Puts the text before the selection's start (vsInsertFlagsInsertAtStart) or after its end
		/// (vsInsertFlagsInsertAtEnd, the only other flag the add-in passes); the selection grows
		/// to hold it.
		/// </summary>
		public void Insert(string text, int flags)
		{
			if (flags == (int)vsInsertFlags.vsInsertFlagsInsertAtStart)
			{
				int at = _top.Offset;
				int length = _buffer.Insert(at, text);
				_top.Offset = at;
				_bottom.Offset = Math.Max(_bottom.Offset, at + length);
			}
			else
			{
				int at = _bottom.Offset;
				int length = _buffer.Insert(at, text);
				_top.Offset = Math.Min(_top.Offset, at);
				_bottom.Offset = at + length;
			}
		}

		public void Cut()
		{
			_buffer.Remove(_top.Offset, _bottom.Offset - _top.Offset);
		}

		/// <summary>
		/// Formatting is left to the author here: the text stays as it is.
		/// </summary>
		public void SmartFormat()
		{
		}

		public void MoveTo(int line, int column, bool extend)
		{
			if (line < 1 || line > _buffer.LineCount)
				throw new ArgumentException("No line " + line);
			int offset = Math.Min(_buffer.LineStart(line) + column - 1, _buffer.LineEnd(line));
			int anchor = extend ? _top.Offset : offset;
			_top.Offset = Math.Min(anchor, offset);
			_bottom.Offset = Math.Max(anchor, offset);
		}
	}

	/// <summary>
	/// A fixed line, for code elements' start and end and for LineChanged; passes for TextPoint.
	/// </summary>
	public class LinePoint
	{
		public LinePoint(int line)
		{
			Line = line;
		}

		public int Line { get; private set; }
	}
}
