/*
 * Part of the stand-in for Visual Studio, which cannot run here: the file code model, read from
 * the document's current text by the C# and Visual Basic parsers. Each element has its name, its
 * kind and the lines it spans; namespaces and types also list their members.
 */
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;
using CS = Microsoft.CodeAnalysis.CSharp.Syntax;
using VB = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace RegionsHost
{
	/// <summary>
	/// Passes for FileCodeModel.
	/// </summary>
	public class CodeModel
	{
		private SyntaxNode _root;

		public CodeModel(string language, string text)
		{
			_root = language == "CSharp" ? CSharpSyntaxTree.ParseText(text).GetRoot() : VisualBasicSyntaxTree.ParseText(text).GetRoot();
		}

		public CodeElements CodeElements
		{
			// Using directives match no case in NamesOf, so they are left out here, whereas Visual
			// Studio's C# code model lists them as import elements.
			get { return ElementsIn(_root); }
		}

		/// <summary>
		/// The code elements declared directly in parent.
		/// </summary>
		public static CodeElements ElementsIn(SyntaxNode parent)
		{
			List<CodeElement> elements = new List<CodeElement>();
			foreach (SyntaxNode node in parent.ChildNodes())
			{
				foreach (string name in NamesOf(node))
					elements.Add(new ModelElement(node, name, KindOf(node)).Proxy);
			}
			// Only enumeration and Count reach the list. CodeElements.Item, which Visual Studio
			// answers for a 1-based index or a name, finds no Item method on a list and throws
			// NotSupportedException here.
			return StandIn.Of<CodeElements>(elements);
		}

		private static vsCMElement KindOf(SyntaxNode node)
		{
			if (node is CS.BaseNamespaceDeclarationSyntax || node is VB.NamespaceBlockSyntax)
				return vsCMElement.vsCMElementNamespace;
			if (node is CS.StructDeclarationSyntax || node is VB.StructureBlockSyntax)
				return vsCMElement.vsCMElementStruct;
			if (node is CS.InterfaceDeclarationSyntax || node is VB.InterfaceBlockSyntax)
				return vsCMElement.vsCMElementInterface;
			if (node is CS.EnumDeclarationSyntax || node is VB.EnumBlockSyntax)
				return vsCMElement.vsCMElementEnum;
			if (node is VB.ModuleBlockSyntax)
				return vsCMElement.vsCMElementModule;
			if (node is CS.TypeDeclarationSyntax || node is VB.ClassBlockSyntax)
				return vsCMElement.vsCMElementClass;
			if (node is CS.BaseMethodDeclarationSyntax || node is VB.MethodBlockBaseSyntax || node is VB.MethodStatementSyntax)
				return vsCMElement.vsCMElementFunction;
			if (node is CS.BasePropertyDeclarationSyntax || node is VB.PropertyBlockSyntax || node is VB.PropertyStatementSyntax)
				return vsCMElement.vsCMElementProperty;
			if (node is CS.DelegateDeclarationSyntax || node is VB.DelegateStatementSyntax)
				return vsCMElement.vsCMElementDelegate;
			// Events declared in C# also end here and are reported as variables, where Visual
			// Studio gives vsCMElementEvent.
			return vsCMElement.vsCMElementVariable;
		}

		/// <summary>
		/// The names a declaration gives: one for most, one a variable for fields, none for what
		/// is no code element.
		/// </summary>
		private static IEnumerable<string> NamesOf(SyntaxNode node)
		{
			if (node is CS.BaseNamespaceDeclarationSyntax)
				return new[] { ((CS.BaseNamespaceDeclarationSyntax)node).Name.ToString() };
			if (node is CS.BaseTypeDeclarationSyntax)
				return new[] { ((CS.BaseTypeDeclarationSyntax)node).Identifier.Text };
			if (node is CS.MethodDeclarationSyntax)
				return new[] { ((CS.MethodDeclarationSyntax)node).Identifier.Text };
			if (node is CS.ConstructorDeclarationSyntax)
				return new[] { ((CS.ConstructorDeclarationSyntax)node).Identifier.Text };
			if (node is CS.DestructorDeclarationSyntax)
				return new[] { "~" + ((CS.DestructorDeclarationSyntax)node).Identifier.Text };
			if (node is CS.OperatorDeclarationSyntax)
				return new[] { "operator " + ((CS.OperatorDeclarationSyntax)node).OperatorToken.Text };
			if (node is CS.ConversionOperatorDeclarationSyntax)
				return new[] { "operator " + ((CS.ConversionOperatorDeclarationSyntax)node).Type };
			if (node is CS.PropertyDeclarationSyntax)
				return new[] { ((CS.PropertyDeclarationSyntax)node).Identifier.Text };
			if (node is CS.IndexerDeclarationSyntax)
				return new[] { "this" };
			if (node is CS.EventDeclarationSyntax)
				return new[] { ((CS.EventDeclarationSyntax)node).Identifier.Text };
			if (node is CS.BaseFieldDeclarationSyntax)
				return ((CS.BaseFieldDeclarationSyntax)node).Declaration.Variables.Select(v => v.Identifier.Text);
			if (node is CS.EnumMemberDeclarationSyntax)
				return new[] { ((CS.EnumMemberDeclarationSyntax)node).Identifier.Text };
			if (node is CS.DelegateDeclarationSyntax)
				return new[] { ((CS.DelegateDeclarationSyntax)node).Identifier.Text };

			if (node is VB.NamespaceBlockSyntax)
				return new[] { ((VB.NamespaceBlockSyntax)node).NamespaceStatement.Name.ToString() };
			if (node is VB.TypeBlockSyntax)
				return new[] { ((VB.TypeBlockSyntax)node).BlockStatement.Identifier.Text };
			if (node is VB.EnumBlockSyntax)
				return new[] { ((VB.EnumBlockSyntax)node).EnumStatement.Identifier.Text };
			if (node is VB.MethodBlockSyntax)
				return new[] { ((VB.MethodBlockSyntax)node).SubOrFunctionStatement.Identifier.Text };
			if (node is VB.MethodBlockBaseSyntax)
				return new[] { "New" };
			if (node is VB.MethodStatementSyntax)
				return new[] { ((VB.MethodStatementSyntax)node).Identifier.Text };
			if (node is VB.PropertyBlockSyntax)
				return new[] { ((VB.PropertyBlockSyntax)node).PropertyStatement.Identifier.Text };
			if (node is VB.PropertyStatementSyntax)
				return new[] { ((VB.PropertyStatementSyntax)node).Identifier.Text };
			if (node is VB.FieldDeclarationSyntax)
				return ((VB.FieldDeclarationSyntax)node).Declarators.SelectMany(d => d.Names).Select(n => n.Identifier.Text);
			if (node is VB.EnumMemberDeclarationSyntax)
				return new[] { ((VB.EnumMemberDeclarationSyntax)node).Identifier.Text };
			if (node is VB.DelegateStatementSyntax)
				return new[] { ((VB.DelegateStatementSyntax)node).Identifier.Text };
			return new string[0];
		}
	}

	/// <summary>
	/// One declaration; passes for CodeElement and, for namespaces and types, for CodeNamespace,
	/// CodeClass, CodeStruct, CodeEnum or CodeInterface.
	/// </summary>
	public class ModelElement
	{
		private SyntaxNode _node;

		public ModelElement(SyntaxNode node, string name, vsCMElement kind)
		{
			_node = node;
			Name = name;
			Kind = kind;
		}

		public string Name { get; private set; }
		public vsCMElement Kind { get; private set; }

		public CodeElement Proxy
		{
			get
			{
				switch (Kind)
				{
					case vsCMElement.vsCMElementNamespace: return StandIn.Of<CodeElement>(this, typeof(CodeNamespace));
					case vsCMElement.vsCMElementClass: return StandIn.Of<CodeElement>(this, typeof(CodeClass));
					case vsCMElement.vsCMElementStruct: return StandIn.Of<CodeElement>(this, typeof(CodeStruct));
					case vsCMElement.vsCMElementEnum: return StandIn.Of<CodeElement>(this, typeof(CodeEnum));
					case vsCMElement.vsCMElementInterface: return StandIn.Of<CodeElement>(this, typeof(CodeInterface));
					default: return StandIn.Of<CodeElement>(this);
				}
			}
		}

		public TextPoint StartPoint
		{
			get { return StandIn.Of<TextPoint>(new LinePoint(_node.GetLocation().GetLineSpan().StartLinePosition.Line + 1)); }
		}

		public TextPoint EndPoint
		{
			get { return StandIn.Of<TextPoint>(new LinePoint(_node.GetLocation().GetLineSpan().EndLinePosition.Line + 1)); }
		}

		public CodeElements Members
		{
			get { return CodeModel.ElementsIn(_node); }
		}
	}
}
