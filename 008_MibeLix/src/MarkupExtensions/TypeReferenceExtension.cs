/*
 * Returns a new ResourceDictionary loaded from "<TargetType.Name>.xaml" in the FileRecords.UI
 * assembly; TargetType must be set first.
 */
using System;
using System.IO.Compression;
using System.Windows.Markup;
using System.Windows;

namespace MarkupExtensions
{
    public class TypeReferenceExtension : MarkupExtension
    {
        private Type _type;
        public Type TargetType { get => _type; set => _type = value; }
        public TypeReferenceExtension() { }
        public TypeReferenceExtension(Type type) => TargetType = type;
        /// <summary>
        /// Each call builds a fresh dictionary, so every use site gets its own instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => new ResourceDictionary { Source = new Uri($"/FileRecords.UI;component/{TargetType.Name}.xaml", UriKind.RelativeOrAbsolute) };
    }
}
