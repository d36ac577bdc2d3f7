using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prometheus.UIUtility
{
    /// <summary>
    ///     <Summary>Часто используемые функции для работы с интерфейсом пользователя</Summary>
    ///     <Summary>Бибилиотека предназначена для работы в средах WPF и SilverLight</Summary>
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Suffix inserted into the assembly name by CompileResourceString, giving
        /// "jSLCore.Client.Presentation.Wpf".
        /// </summary>
        public const string DirtyHack = ".Wpf";

        #region Visual Details

        /// <summary>
        ///     Проверяет является ли данный элемент ребёнком заданного объекта.
        /// </summary>
        /// <param name="element">Элемент поиска</param>
        /// <param name="parent">Корневой элемент</param>
        /// <param name="includeTemplatedParent">Использовать визуальное дерево для поиска</param>
        /// <returns>
        ///     Возвращает true если элемент является потомком
        /// </returns>
        public static bool IsImplicitParent(
            this FrameworkElement element,
            UIElement parent,
            bool includeTemplatedParent = true)
        {
            return IsImplicitParent(element, parent, false, includeTemplatedParent);
        }

        /// <summary>
        /// Walks the logical parent chain first and falls back to the visual parent only when the
        /// logical chain gives no match; includeThis is false only for the starting element, so an
        /// element never counts as its own parent.
        /// </summary>
        private static bool IsImplicitParent(
            this FrameworkElement element,
            UIElement parent,
            bool includeThis,
            bool includeTemplatedParent)
        {
            // Checked on every recursive step, so a null parent throws here rather than returning
            // false.
            if (parent == null)
            {
                throw new InvalidOperationException("Агрумент parent не может быть Null");
            }

            if (includeThis && element == parent)
            {
                return true;
            }

            bool result = false;
            if (element.Parent is FrameworkElement)
            {
                result = IsImplicitParent((FrameworkElement) element.Parent, parent, true, includeTemplatedParent);
            }
            if (!result && includeTemplatedParent)
            {
                var visualParent = VisualTreeHelper.GetParent(element);
                if (visualParent is FrameworkElement)
                {
                    result = IsImplicitParent((FrameworkElement) visualParent, parent, true, true);
                }
            }

            return result;
        }

        /// <summary>
        ///     Поиск ближайшего предка заданного типа
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <returns>
        ///     Найденный предок или null
        /// </returns>
        public static T FindAncestor<T>(this FrameworkElement element) where T : DependencyObject
        {
            return FindAncestorUpstairs<T>(element, false, true);
        }

        /// <summary>
        ///     Поиск ближайшего предка заданного типа
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="useTemplatedParent">Указывает на используемое направление поиска</param>
        /// <returns>
        ///     Найденный предок или null
        /// </returns>
        public static T FindAncestor<T>(this FrameworkElement element, bool useTemplatedParent)
            where T : DependencyObject
        {
            return FindAncestorUpstairs<T>(element, false, useTemplatedParent);
        }

        /// <summary>
        /// Searches the logical Parent chain first and only then, when useTemplatedParent is set,
        /// the visual parent chain; each level starts again with the logical chain.
        /// </summary>
        private static T FindAncestorUpstairs<T>(
            this DependencyObject element,
            bool includeThis,
            bool useTemplatedParent) where T : DependencyObject
        {
            if (element == null)
            {
                return null;
            }

            if (includeThis)
            {
                // Matches the exact type or any subclass, so asking for a base type returns the
                // nearest derived ancestor.
                if (element.GetType() == typeof (T) || element.GetType().IsSubclassOf(typeof (T)))
                {
                    return (T) element;
                }
            }
            // Only FrameworkElement exposes a logical Parent; other visuals go straight to the
            // visual step, and a content element such as a Paragraph, which has no visual parent,
            // ends this level, so the child below goes on with its own visual parent.
            if (element is FrameworkElement && ((FrameworkElement) element).Parent != null)
            {
                var result = FindAncestorUpstairs<T>(((FrameworkElement) element).Parent, true, useTemplatedParent);
                if (result != null)
                {
                    return result;
                }
            }
            if (useTemplatedParent && (element is Visual || element is Visual3D))
            {
                var visualParent = VisualTreeHelper.GetParent(element);
                // A null visual parent returns null through the check at the top, which ends the
                // search.
                return FindAncestorUpstairs<T>(visualParent, true, true);
            }

            return null;
        }

        #endregion

        #region Styles and ressources

        /// <summary>
        ///     Возвращает стандартный ресурс визуальной темы библиотеки контролов (выбирается автоматически).
        /// </summary>
        public static ResourceDictionary LoadVisualResource()
        {
            return new ResourceDictionary
            {
                Source =
                    new Uri("/jSLCore.Client.Presentation.Wpf;component/DefaultWPFVisualStyle.xaml", UriKind.RelativeOrAbsolute)
            };
        }

        #endregion

        #region Element Details

        /// <summary>
        ///     Getting focused element inside UIElement
        /// </summary>
        public static FrameworkElement GetFocusedElement(this FrameworkElement control)
        {
            return FocusManager.GetFocusedElement(control) as FrameworkElement;
        }

        /// <summary>
        ///     Получить полный путь элемента
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <returns>
        ///     Всегда null
        /// </returns>
        public static string GetDefaultElementPath(this FrameworkElement element)
        {
            return null;
        }

        /// <summary>
        ///     Родители и элемент в визуальном дереве
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>
        ///     The <see cref="List{T}" />.
        /// </returns>
        public static IEnumerable<FrameworkElement> GetVisualAncestorsAndSelf(this FrameworkElement element)
        {
            // Unlike the DependencyObject overload, this one follows the logical Parent and falls
            // back to TemplatedParent, not the visual tree; the list is filled at once, not
            // lazily.
            var result = new List<FrameworkElement>(5);
            while (element != null)
            {
                result.Add(element);
                var next = element.Parent as FrameworkElement;
                if (next == null)
                {
                    next = element.TemplatedParent as FrameworkElement;
                }
                element = next;
            }

            return result.ToArray();
        }
        
        #endregion

        #region Element Method Helpers

        /// <summary>
        ///     Устанавливает источник потока изображения
        /// </summary>
        /// <param name="image">Объект изображения</param>
        /// <param name="stream">Поток</param>
        public static void SetSource(this BitmapImage image, Stream stream)
        {
            image.StreamSource = stream;
        }

        #region Resources

        /// <summary>
        ///     Формирует ссылку на ресурс в управляющем модуле
        /// </summary>
        /// <param name="relativeUri">Полный путь к ресурсу внутри библиотеки</param>
        /// <returns>
        /// </returns>
        public static Uri CompileResourceString(string relativeUri)
        {
            // With relativeUri "Images/a.png" the result is
            // "/jSLCore.Client.Presentation.Wpf;component/Images/a.png".
            return new Uri(string.Format("/jSLCore.Client.Presentation{0};component/{1}", DirtyHack, relativeUri),
                UriKind.RelativeOrAbsolute);
        }

        #endregion

        /// <summary>
        ///     Shows the UI validation error on particular element using a supplied error text
        /// </summary>
        public static bool ShowUIError(FrameworkElement element, string errorText)
        {
            // The self-binding exists only to give Validation a BindingExpression to mark; the
            // rule and error object are built by hand.
            var binding = new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self)
            };
            var validator = new HackRule(errorText);

            binding.ValidationRules.Add(validator);
            // The binding is placed on CustomErrorProperty, which is registered for
            // DependencyErrorObject, so the validation state does not touch any real property of
            // the element.
            var bindEx = element.SetBinding(DependencyErrorObject.CustomErrorProperty, binding);

            // A null or empty text clears any error set by an earlier call.
            if (!string.IsNullOrEmpty(errorText))
            {
                // Uses the "errorTemplate" resource when one is found in scope; otherwise the
                // element's current error template stays.
                var template = (ControlTemplate) element.TryFindResource("errorTemplate");
                if (template != null)
                {
                    Validation.SetErrorTemplate(element, template);
                }

                Validation.MarkInvalid(bindEx, new ValidationError(validator, binding, errorText, null));
            }
            else
            {
                Validation.ClearInvalid(bindEx);
            }

            // Always true; the result carries no success information.
            return true;
        }

        #endregion
    }

    /// <summary>
    ///     Значение свойства с типом зависмого свойства
    /// </summary>
    public class DependencyErrorObject : DependencyObject
    {
        public static readonly DependencyProperty CustomErrorProperty =
            DependencyProperty.Register("CustomError", typeof (string), typeof (DependencyErrorObject));

        /// <summary>
        ///     Устанваливает и возвращает значение узла
        /// </summary>
        public string CustomError
        {
            get { return (string) GetValue(CustomErrorProperty); }
            set { SetValue(CustomErrorProperty, value); }
        }
    }

    /// <summary>
    ///     Правило проверки, сообщающее заданный текст ошибки
    /// </summary>
    public class HackRule : ValidationRule
    {
        private readonly string _errorText;

        /// <summary>
        ///     Создаёт правило с текстом ошибки
        /// </summary>
        /// <param name="errorText">Текст ошибки; пустой текст означает отсутствие ошибки</param>
        public HackRule(string errorText)
        {
            _errorText = errorText;
        }

        /// <summary>
        ///     Возвращает ошибку с заданным текстом или успех, если текст пуст
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return string.IsNullOrEmpty(_errorText)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, _errorText);
        }
    }
}
