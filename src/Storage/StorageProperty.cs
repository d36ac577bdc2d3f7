using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Threading;

namespace Prometheus.UIUtility.Storage
{
    /// <summary>
    /// Представление комбинации Ключ-Значение в Хранилище Изолированных Данных (ХИД)
    /// </summary>
    /// <typeparam name="T">Тип данных ключ-значения</typeparam>
    [DebuggerDisplay("Value={ValueForDebugger}")]
    public abstract class StorageProperty<T>
    {
        private readonly Func<T> _lazyLoad;
        private readonly string _name;
        private readonly bool _singletonLock;
        /// <summary>
        /// Создает экземпляр <see cref="StorageProperty{T}"/>
        /// </summary>
        /// <param name="name"><b>[Guid]</b> Уникальный ключ в ХИД</param>
        /// <param name="singletonLock">Однопоточное использование. Если установлен - блокирует ХИД и удерживает ее для <see cref="Value"/>.</param>
        /// <param name="lazyLoad">Начальное значение запгружаемое при вызове <see cref="SetDefault"/>.</param>
        protected StorageProperty(string name, bool singletonLock, Func<T> lazyLoad)
        {
            _name = name;
            _singletonLock = singletonLock;
            _lazyLoad = lazyLoad;
        }

        /// <summary>
        /// Факт наличия записи о свойстве в ХИП
        /// </summary>
        public bool Exists
        {
            // Runs under the shared lock when singletonLock is set, like every storage access.
            get { return Do(() => IsPropertyExists(_name)); }
        }

        
        public object ValueForDebugger
        {
            get
            {
                // Reading Exists here takes the lock too, so inspecting the value in the debugger
                // can block on the shared lock.
                if (!_isInitialized && !Exists)
                    throw new InvalidOperationException("Value has not been created yet");

                return _localValue;
            }
        }

        protected abstract bool IsPropertyExists(string name);
        protected abstract T GetValue(string name);
        protected abstract void SetValue(string name, T value);

        private bool _isInitialized;
        private T _localValue;
        /// <summary>
        /// Ключ-значение из ХИД
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public T Value
        {
            get
            {
                return Do(() =>
                          {
                              // Storage is read only once; later changes made to the storage by
                              // other instances are not seen.
                              if (!_isInitialized)
                              {
                                  if (!Exists)
                                  {
                                      // SetDefault writes the default through the Value setter, so
                                      // a missing key is stored on first read and then marked
                                      // initialized.
                                      SetDefault();
                                  }
                                  else
                                  {
                                      _localValue = GetValue(_name);
                                      _isInitialized = true;
                                  }
                              }
                              return _localValue;
                          });
            }
            set
            {
                Do(() =>
                   {
                       SetValue(_name, value);
                       _localValue = value;
                       _isInitialized = true;
                       return (object)null;
                   });
            }
        }

        /// <summary>
        /// Monitor is reentrant, so the nested Do calls from the getter (Exists, SetDefault) on the
        /// same thread do not deadlock.
        /// </summary>
        private TResult Do<TResult>(Func<TResult> func)
        {
            if(_singletonLock)
                Monitor.Enter(IsolatedStoragePropertyHelper.ThreadLocker);

            try
            {
                return func();
            }
            finally
            {
                if (_singletonLock)
                    Monitor.Exit(IsolatedStoragePropertyHelper.ThreadLocker);
            }
        }

        /// <summary>
        /// Загружает начальное значение из <see cref="_lazyLoad"/>.
        /// Если <see cref="_lazyLoad"/> не инициализирован - устанавливает <c>default(T)</c>.
        /// </summary>
        public void SetDefault()
        {
            // Routed through Value so the default is saved to storage, not only held in memory.
            Value = _lazyLoad != null ? _lazyLoad() : default(T);
        }
    }

    static class IsolatedStoragePropertyHelper
    {
        /// <summary>
        /// One lock object shared by all StorageProperty instances of every T that use
        /// singletonLock, so they serialize against each other.
        /// </summary>
        public static readonly object ThreadLocker = new object();
    }

    /// <summary>
    /// Ключ-значение в ХИД сборки: каждый ключ хранится в отдельном файле с именем ключа
    /// </summary>
    /// <typeparam name="T">Тип данных ключ-значения</typeparam>
    public class IsolatedStorageProperty<T> : StorageProperty<T>
    {
        /// <summary>
        /// Создает экземпляр <see cref="IsolatedStorageProperty{T}"/>
        /// </summary>
        /// <param name="name"><b>[Guid]</b> Уникальный ключ в ХИД</param>
        /// <param name="singletonLock">Однопоточное использование</param>
        /// <param name="lazyLoad">Начальное значение для отсутствующего ключа</param>
        public IsolatedStorageProperty(string name, bool singletonLock, Func<T> lazyLoad)
            : base(name, singletonLock, lazyLoad)
        {
        }

        /// <summary>
        /// Проверяет наличие файла ключа в ХИД
        /// </summary>
        protected override bool IsPropertyExists(string name)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                return store.FileExists(name);
            }
        }

        /// <summary>
        /// Читает значение из файла ключа
        /// </summary>
        protected override T GetValue(string name)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (var stream = store.OpenFile(name, FileMode.Open))
            {
                return (T) new DataContractSerializer(typeof (T)).ReadObject(stream);
            }
        }

        /// <summary>
        /// Записывает значение в файл ключа
        /// </summary>
        protected override void SetValue(string name, T value)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (var stream = store.OpenFile(name, FileMode.Create))
            {
                new DataContractSerializer(typeof (T)).WriteObject(stream, value);
            }
        }
    }
}
