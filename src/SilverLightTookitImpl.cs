using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Prometheus.UIUtility
{
    /// <summary>
    /// Вспомогательные функции для работы с объектами отрисовки.
    /// </summary>
    public static class SilverLightTookitImpl {
        /// <summary>
        /// Получить родителей и себя в визуальном дереве этого объекта.
        /// </summary>
        /// <returns>Цепочка узлов от объекта до корня дерева.</returns>
        /// <param name="element">Объект проверки.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is null.</exception>
        public static IEnumerable<DependencyObject> GetVisualAncestorsAndSelf(this DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // The null check sits in this non-iterator method so the exception is thrown at call
            // time; inside the iterator it would wait until the first MoveNext.
            return GetVisualAncestorsAndSelfIterator(element);
        }

        private static IEnumerable<DependencyObject> GetVisualAncestorsAndSelfIterator(
            DependencyObject element)
        {
            // The element itself comes first, then each visual parent up to the root, where
            // VisualTreeHelper.GetParent returns null and ends the sequence.
            DependencyObject parent = element;
            while (parent != null)
            {
                yield return parent;
                parent = VisualTreeHelper.GetParent(parent);
            }
        }
    }
}
