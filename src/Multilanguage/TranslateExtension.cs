/*
 * XAML markup extension that turns a Key into translated text through one static
 * TranslationService shared by all instances, and shows DesignValue instead while running inside a
 * designer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Infrastructure.Core.Multilanguage
{
    public class TranslateExtension : MarkupExtension
    {
        /// <summary>
        /// Set at startup; while it is null, Translate returns the key itself, so screens show raw
        /// keys.
        /// </summary>
        public static TranslationService TranslationService;
        private string key;
        private string designValue;

        public TranslateExtension()
        {
        }

        public TranslateExtension(string key, string designValue)
        {
            this.key = key;
            this.designValue = designValue;
        }

        /// <summary>
        /// ConstructorArgument ties the property to the constructor parameter, so XAML writers can
        /// emit the positional form.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        [ConstructorArgument("designValue")]
        public string DesignValue
        {
            get { return designValue; }
            set { designValue = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (IsDesignMode())
                return DesignValue;
            return Translate(key);
        }

        public static string Translate(string key)
        {
            if (TranslationService != null)
                return TranslationService.Translate(key);

            return key;
        }

        private static bool IsDesignMode()
        {
            // Designers override the default metadata of IsInDesignModeProperty, so this default
            // is true only inside one.
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }
    }
}
