/*
 * Gathers small shared helpers: frame-driven tweening, a lock-guarded dictionary, reflection-based
 * formatting and dumping of objects, a simple object pool, a progress animation and a stopwatch
 * timing scope. Animator owns one ActionActivator driven by an IFramePulse, and ProgressAnimator
 * creates a fresh Animator for each rising animation after disposing the previous one.
 * ObjectDumper shares a single static ObjectToStringConverter and turns any failure into a fixed
 * message, so callers never see a dumping exception. KeyValueFormatter caches reflected fields per
 * type on first use, and StopwatchHelper hands out Measurement scopes that write their elapsed
 * time when disposed.
 */
using Core.Utils;
using Monosyne;
using Monosyne.Actions;
using Monosyne.Actions.Interval;
using Monosyne.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SYDENOR.Common.Utils
{
    /// <summary>
    /// Holds a single activator whose Action property each interpolation method overwrites before
    /// calling Start on it.
    /// </summary>
    public class Animator : IDisposable
    {
        private readonly ActionActivator _activator;

        public Animator(IFramePulse pulser)
        {
            _activator = new ActionActivator(pulser);
        }

        /// <summary>
        /// Tweens a float from from to to over time, passing each interpolated value to action;
        /// timeFunc, when given, is attached as the time function before the action is started.
        /// </summary>
        public void LinearInterpolation(float time, float from, float to, Action<float> action, Func<float, float> timeFunc = null)
        {
            var intervalAction = new InterpolateIntervalAction<float>().WithParameters(time, from, to, MathHelper.LinearInterpolation);
            if (timeFunc != null)
            {
                intervalAction.WithTimeFunction(timeFunc);
            }
            intervalAction.ValueChange += action;
            _activator.Action = intervalAction;
            _activator.Start();
        }

        public void LinearInterpolationWithDone(float time, float from, float to, Action<float> action, Func<float, float> timeFunc = null, Action onDone = null)
        {
            var intervalAction = new InterpolateIntervalAction<float>().WithParameters(time, from, to, MathHelper.LinearInterpolation);
            if (timeFunc != null)
            {
                intervalAction.WithTimeFunction(timeFunc);
            }
            intervalAction.ValueChange += action;
            // Done is subscribed even when onDone is null; the null check inside the handler keeps
            // completion harmless in that case.
            intervalAction.Done += () =>
            {
                if (onDone != null)
                {
                    onDone.Invoke();
                }
            };
            _activator.Action = intervalAction;

            _activator.Start();
        }

        /// <summary>
        /// The generic overload takes the blend function as a parameter, whereas the float
        /// overloads always use MathHelper.LinearInterpolation.
        /// </summary>
        public void LinearInterpolation<T>(float time, T from, T to, Action<T> action, Func<T, T, float, T> interpolationFunc, Func<float, float> timeFunc = null) where T : IEquatable<T>
        {
            var intervalAction = new InterpolateIntervalAction<T>().WithParameters(time, from, to, interpolationFunc);
            if (timeFunc != null)
            {
                intervalAction.WithTimeFunction(timeFunc);
            }
            intervalAction.ValueChange += action;
            _activator.Action = intervalAction;
            _activator.Start();
        }

        /// <summary>
        /// End is called only when some action has been assigned, so calling this before any
        /// interpolation does nothing.
        /// </summary>
        public void InterruptAction()
        {
            if (_activator.Action != null)
            {
                _activator.End();
            }
        }

        public AbstractAction CurrentAction()
        {
            return _activator.Action;
        }

        /// <summary>
        /// Disposal calls Stop on the activator, whereas InterruptAction calls End.
        /// </summary>
        public void Dispose()
        {
            if (_activator != null)
            {
                _activator.Stop();
            }
        }
    }

    /// <summary>
    /// A Dictionary wrapper in which every member takes the same private lock, so each single call
    /// is atomic. Sequences of calls are not: ContainsKey followed by the indexer can see the key
    /// removed in between, which is why TryAdd and TryRemove do their check and change under one
    /// lock hold.
    /// </summary>
    public class ConcurrentDictionary<TKey, TValue>
    {
        private Dictionary<TKey, TValue> dictionary;

        /// <summary>
        /// Default capacity is 10; a null comparer gives the key type's default equality.
        /// </summary>
        public ConcurrentDictionary() : this(10, null) { }

        public ConcurrentDictionary(IEqualityComparer<TKey> comparer) : this(10, comparer) { }

        /// <summary>
        /// The one monitor for all reads and writes; being private, no outside code can lock on it
        /// and stall these members.
        /// </summary>
        private object lockObject = new object();

        public ConcurrentDictionary(int capacity) : this(capacity, null) { }

        public ConcurrentDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
        }

        public int Count
        {
            get
            {
                int count;

                lock (lockObject)
                {
                    count = dictionary.Count;
                }

                return count;
            }
        }

        public bool IsEmpty
        {
            get
            {
                bool isEmpty;
                lock (lockObject)
                {
                    isEmpty = dictionary.Count == 0;
                }

                return isEmpty;
            }
        }

        /// <summary>
        /// Returns a copy of the keys taken under the lock, so enumerating it is safe while
        /// another thread modifies the dictionary.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                ICollection<TKey> copy;

                lock (lockObject)
                {
                    copy = dictionary.Keys.ToArray();
                }

                return copy;
            }
        }

        /// <summary>
        /// A copy taken under the lock, as with Keys.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                ICollection<TValue> copy;

                lock (lockObject)
                {
                    copy = dictionary.Values.ToArray();
                }

                return copy;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                lock (lockObject)
                {
                    // A missing key throws KeyNotFoundException from the inner Dictionary; the
                    // lock statement still releases the lock.
                    value = dictionary[key];
                }
                return value;
            }
            set
            {
                lock (lockObject)
                {
                    // The setter adds or overwrites, unlike TryAdd, which refuses a key already
                    // present.
                    dictionary[key] = value;
                }
            }
        }

        public void Clear()
        {
            lock (lockObject)
            {
                dictionary.Clear();
            }
        }

        public bool ContainsKey(TKey key)
        {
            bool contains;

            lock (lockObject)
            {
                contains = dictionary.ContainsKey(key);
            }

            return contains;
        }

        public KeyValuePair<TKey, TValue>[] ToArray()
        {
            KeyValuePair<TKey, TValue>[] copy;

            lock (lockObject)
            {
                // The snapshot array is independent of later changes to the dictionary.
                copy = dictionary.ToArray();
            }

            return copy;
        }

        public bool TryAdd(TKey key, TValue value)
        {
            lock (lockObject)
            {
                // Check and add share one lock hold, so two threads adding the same key cannot
                // both succeed; the second gets false and its value is not stored.
                if (dictionary.ContainsKey(key))
                {
                    return false;
                }
                dictionary.Add(key, value);
            }
            return true;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            bool found;

            lock (lockObject)
            {
                found = dictionary.TryGetValue(key, out value);
            }

            return found;
        }

        public bool TryRemove(TKey key, out TValue value)
        {
            bool found;

            lock (lockObject)
            {
                // Reading and removing inside one lock hold means only one caller can receive a
                // given entry; on a miss value is default(TValue).
                found = dictionary.TryGetValue(key, out value);
                if (found)
                {
                    dictionary.Remove(key);
                }
            }

            return found;
        }
    }

    /// <summary>
    /// Flattens an object's fields into name/value strings by reflection, caching the field list
    /// per runtime type.
    /// </summary>
    public class KeyValueFormatter
    {
        private Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();

        public Dictionary<string, string> ToKeyValuePairs(object request)
        {
            // An existing Dictionary<string, string> is handed back as the same instance, not a
            // copy, so caller changes to the result affect that dictionary.
            var alreadyFormed = request as Dictionary<string, string>;
            if (alreadyFormed != null)
            {
                return alreadyFormed;
            }

            // request must not be null, since GetType is called on it.
            var type = request.GetType();
            FieldInfo[] members;

            // The first call for a type reflects its runtime fields, non-public ones included, and
            // stores them; later calls for that type reuse the array.
            if (!_cache.TryGetValue(type, out members))
            {
                _cache[type] = members = type.GetRuntimeFields().ToArray();
            }

            var result = new Dictionary<string, string>(members.Length);

            foreach (var memberInfo in members)
            {
                var value = memberInfo.GetValue(request);

                // Enums are written as their integer value, whatever their underlying type. This is
                // checked before the null test because an enum field is never null.
                if (memberInfo.FieldType.GetTypeInfo().IsEnum)
                {
                    // For example, a field holding an enum member declared as 3 is written as "3"
                    // rather than the member's name.
                    result[memberInfo.Name] = ((Enum)value).ToString("D");
                    continue;
                }

                // Null fields are left out of the result rather than written as empty strings.
                if (value == null)
                {
                    continue;
                }

                // Other values use their own ToString, so numbers and dates are formatted with the
                // current culture.
                result[memberInfo.Name] = value.ToString();
            }

            return result;
        }
    }

    public static class ObjectDumper
    {
        /// <summary>
        /// One converter instance serves every call; it keeps no fields, the recursion depth being
        /// passed by reference within each call.
        /// </summary>
        private static readonly ObjectToStringConverter Converter = new ObjectToStringConverter();

        /// <summary>
        /// Dumps an object to its string representation
        /// </summary>
        public static string Dump(object request)
        {
            try
            {
                return Converter.ConvertToString(request);
            }
            catch
            {
                // A null request also ends here, because SerializeSelf calls GetType on it, and
                // the message then reports "null".
                return "!!! Object Dump failed !!! Type: " + (request != null ? request.GetType().Name : "null");
            }
        }
    }

    /// <summary>
    /// Class to convert any object to a string representation
    /// </summary>
    public class ObjectToStringConverter
    {
        /// <summary>
        /// Self Object Serializer - used to serialize 1 object and return the string
        /// </summary>
        private string SerializeSelf(object obj, ref int recursionLevel)
        {
            // Writes obj as a brace-wrapped block indented by recursionLevel tabs. recursionLevel
            // is passed by ref so nested calls raise and lower one shared depth, and every raise
            // is undone before control returns to the caller.
            var serialized = new StringBuilder();
            Type type = obj.GetType();
            // Members are non-indexed properties of any visibility plus public fields only;
            // indexers are dropped because they need arguments to be read.
            IEnumerable<MemberInfo> listOfMembers = type.GetRuntimeProperties()
                .Where(p => p.GetIndexParameters().Any() == false)
                .Concat(type.GetRuntimeFields().Where(f => f.IsPublic).Cast<MemberInfo>());

            serialized.Append(CreateTabs(recursionLevel) + "{");

            // When obj is itself a collection (strings excepted), its items are listed in brackets
            // under an unnamed header instead of its members.
            if (typeof(System.Collections.IEnumerable).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()) && type != typeof(string))
            {
                var ienumerable = (System.Collections.IEnumerable)obj;

                if (ienumerable != null)
                {
                    var arrayValues = new StringBuilder();

                    arrayValues.Append(Environment.NewLine +
                                          CreateTabs(recursionLevel + 1) +
                                          Environment.NewLine +
                                          CreateTabs(recursionLevel + 1) + "["
                        );

                    GetArrayValues(ref recursionLevel, ienumerable, arrayValues, serialized);
                }
            }
            else
            {
                foreach (MemberInfo memberInfo in listOfMembers)
                {
                    Type propType;
                    object value = null;

                    if (memberInfo is PropertyInfo)
                    {
                        // Write-only properties are skipped since there is nothing to read.
                        if (((PropertyInfo)memberInfo).GetMethod == null)
                        {
                            continue;
                        }
                        value = ((PropertyInfo)memberInfo).GetValue(obj, null);
                        // The runtime type of a non-null value decides how it is printed, so a
                        // member declared as object that holds a string prints as a string; for
                        // null the declared type is used.
                        propType = value != null ? value.GetType() : ((PropertyInfo)memberInfo).PropertyType;
                    }
                    else
                    {
                        value = ((FieldInfo)memberInfo).GetValue(obj);
                        propType = value != null ? value.GetType() : ((FieldInfo)memberInfo).FieldType;
                    }

                    // Class values that are neither strings nor collections are serialized
                    // recursively one level deeper. A null one prints its type on the same line,
                    // e.g. a null member Next of type Node gives "Next: (Node)null,".
                    if (propType.GetTypeInfo().IsClass && !typeof(System.Collections.IEnumerable).GetTypeInfo().IsAssignableFrom(propType.GetTypeInfo()) && propType != typeof(string))
                    {
                        recursionLevel++;
                        string elementSerialized = value == null ? string.Format(" ({0})null", propType.Name) : SerializeSelf(value, ref recursionLevel);
                        string addedRow = (value == null ? string.Empty : Environment.NewLine);
                        serialized.Append(string.Format("{0}{1}{2}:{3}{4},", Environment.NewLine, CreateTabs(recursionLevel), memberInfo.Name, addedRow, elementSerialized));
                        // The depth is restored so later members of this object keep this object's
                        // indentation.
                        recursionLevel--;
                        continue;
                    }

                    if (typeof(System.Collections.IEnumerable).GetTypeInfo().IsAssignableFrom(propType.GetTypeInfo()) && propType != typeof(string))
                    {
                        var ienumerable = (System.Collections.IEnumerable)value;
                        // Null collections are omitted entirely, unlike null strings and null
                        // class members, which are printed.
                        if (ienumerable == null)
                        {
                            continue;
                        }

                        var arrayValues = new StringBuilder();

                        arrayValues.Append(Environment.NewLine +
                                              CreateTabs(recursionLevel + 1) + memberInfo.Name + ":" +
                                              Environment.NewLine +
                                              CreateTabs(recursionLevel + 1) + "[");

                        GetArrayValues(ref recursionLevel, ienumerable, arrayValues, serialized);
                    }
                    else
                    {
                        // Value types and non-null strings are printed through string.Format, i.e.
                        // their ToString. A null string shows as " (string)null" and an empty one
                        // as two quote marks so that it stays visible.
                        object printValue = (propType == typeof(string)) && value == null ? " (string)null" : value;

                        if ((propType == typeof(string)) && value != null && (string)value == string.Empty)
                        {
                            printValue = "\"\"";
                        }

                        serialized.Append(string.Format("{0}{1}{2}: {3},", Environment.NewLine, CreateTabs(recursionLevel + 1), memberInfo.Name, printValue));
                    }
                }
            }
            //Remove the last comma, it is un-needed -> also add a closing curly bracket -> return
            string trimmedString = serialized.ToString().TrimEnd(',');
            // After the trailing comma is trimmed, the closing brace goes on its own line at this
            // object's depth.
            trimmedString = string.Format("{0} {1}{2}}}", trimmedString, Environment.NewLine, CreateTabs(recursionLevel));
            return trimmedString;
        }

        /// <summary>
        /// Helper method to go through an IEnumerable and append it's values
        /// </summary>
        private void GetArrayValues(ref int recursionLevel, System.Collections.IEnumerable array, StringBuilder internalArraySerialized, StringBuilder result)
        {
            // Appends one entry per item to internalArraySerialized, then moves the finished
            // bracketed text into result. Class items and key/value pairs each get their own
            // block, while other values share a line separated by commas.
            bool isFirst = true;
            foreach (var item in array)
            {
                TypeInfo ti = item == null ? null : item.GetType().GetTypeInfo();
                var isClass = ti != null && ti.IsClass;

                // KeyValuePair is a struct, so it is forced onto the class path to print its Key
                // and Value properties instead of its ToString text.
                if (ti != null && ti.IsGenericType && typeof(KeyValuePair<,>) == ti.GetGenericTypeDefinition())
                {
                    isClass = true;
                }

                if (isClass)
                {
                    // Class items are indented two levels deeper than the enclosing depth, and the
                    // depth is restored right after.
                    recursionLevel = recursionLevel + 2;
                    string elementSerialized = SerializeSelf(item, ref recursionLevel);
                    internalArraySerialized.Append(string.Format("{0}{1},", Environment.NewLine, elementSerialized));
                    recursionLevel = recursionLevel - 2;
                }
                else
                {
                    // The line break and indent are added only before the very first item, so when
                    // that item is a plain value all plain values share that line; e.g. an int
                    // array {1, 2, 3} gives the single line "1, 2, 3".
                    if (isFirst)
                    {
                        internalArraySerialized.Append(Environment.NewLine + CreateTabs(recursionLevel + 2));
                    }
                    // A null element is written as an empty item.
                    internalArraySerialized.Append(item + ", ");
                }

                isFirst = false;
            }
            char[] charsToTrim = { ',', ' ' };
            //trim the last ", " - it is un-needed
            string trimmedString = internalArraySerialized.ToString().TrimEnd(charsToTrim);
            // The closing bracket sits one level deeper than the owning object, aligned with the
            // header line written before the opening bracket.
            result.Append(trimmedString + Environment.NewLine + CreateTabs(recursionLevel + 1) + "],");
        }

        /// <summary>
        /// Creates tabs - separation for readability
        /// </summary>
        private string CreateTabs(int numTabs)
        {
            return new string('\t', numTabs);
        }

        /// <summary>
        /// Converts an object into "RecursionLevel" - able to serialize multilevel objects
        /// </summary>
        public string ConvertToString(object obj)
        {
            // Each call starts at depth zero, so the top-level brace has no indent.
            int recursionLevel = 0;
            return SerializeSelf(obj, ref recursionLevel);
        }
    }

    /// <summary>
    /// Keeps reusable instances in a FIFO queue, pre-filled with initialCapacity items from the
    /// factory. TakeOne falls back to the factory when the queue is empty, and Return enqueues with
    /// no check or limit, so the pool can grow past its initial size and a returned object is
    /// handed out again as it is.
    /// </summary>
    public class ObjectPool<T> : IDisposable
    {
        private readonly Func<T> _factory;

        private readonly Queue<T> _queue;

        public ObjectPool(Func<T> factory, int initialCapacity)
        {
            _factory = factory;
            _queue = new Queue<T>(initialCapacity);

            for (int i = 0; i < initialCapacity; i++)
            {
                _queue.Enqueue(_factory());
            }
        }

        public T TakeOne()
        {
            if (_queue.Count > 0)
            {
                return _queue.Dequeue();
            }

            return _factory();
        }

        public void Return(T obj)
        {
            _queue.Enqueue(obj);
        }

        /// <summary>
        /// Only objects currently in the queue are disposed; instances taken out and not returned
        /// are not touched.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _queue.OfType<IDisposable>())
            {
                disposable.Dispose();
            }
        }
    }

    /// <summary>
    /// Animates a value upward from LastValue to a target, reporting each step through
    /// valueChangedAction, and jumps straight to targets at or below LastValue.
    /// </summary>
    public class ProgressAnimator : IDisposable
    {
        private readonly IFramePulse _framePulse;
        private readonly Action<double> _valueChangedAction;
        private readonly Action _onStart;
        private readonly Action _onEnd;

        private Animator _animator;

        public ProgressAnimator(IFramePulse framePulse, double initialValue, Action<double> valueChangedAction, Action onStart = null, Action onEnd = null)
        {
            _framePulse = framePulse;
            LastValue = initialValue;
            _valueChangedAction = valueChangedAction;
            _onStart = onStart;
            _onEnd = onEnd;
        }

        public double LastValue { get; set; }

        public void Animate(double to, float time)
        {
            // The previous Animator is disposed before a new one may be created, so at most one is
            // kept.
            if (_animator != null)
            {
                _animator.Dispose();
                _animator = null;
            }

            if (_onStart != null)
            {
                _onStart();
            }

            // Example: with LastValue 10, Animate(25, 1) interpolates 0 to 15 and reports 10 up to
            // 25, calling onEnd once the reported value is within 0.00001 of 25. A later
            // Animate(5, 1) has delta -20, so 5 is reported at once along with onEnd.
            double delta = to - LastValue;

            if (delta > 0)
            {
                // The start value is captured because LastValue is overwritten with the target
                // before the animation runs.
                double originalLastValue = LastValue;
                _animator = new Animator(_framePulse);
                _animator.LinearInterpolation<double>(time, 0, delta,
                    f =>
                    {
                        double newValue = originalLastValue + f;
                        _valueChangedAction(newValue);

                        if (_onEnd != null && Math.Abs(newValue - to) < 0.00001f)
                        {
                            _onEnd();
                        }
                    },
                    MathHelper.LinearInterpolation);
            }
            else
            {
                _valueChangedAction(to);
                if (_onEnd != null)
                {
                    _onEnd();
                }
            }

            // LastValue becomes the target at once, not when the animation finishes, so an
            // interrupting call measures its delta from the previous target rather than the value
            // last reported.
            LastValue = to;
        }

        public void Dispose()
        {
            if (_animator != null)
            {
                _animator.Dispose();
            }
        }
    }

    /// <summary>
    /// Profile returns a running Measurement meant for a using block; disposing it writes the
    /// message and elapsed time to the given writer, or to the class logger at debug level when
    /// none is given.
    /// </summary>
    public class StopwatchHelper
    {
        public static Measurement Profile(string msg, Action<string> writer = null)
        {
            if (writer != null)
            {
                return new Measurement(msg, writer);
            }

            return new Measurement(msg, (s) => Log.Debug(s.EscapeFormattingBraces()));
        }

        public static Measurement Profile(string msg, Action<string,object[]> writer)
        {
            // The two-argument writer is adapted by passing an empty argument array; a null writer
            // falls back to the logger as in the other overload.
            return new Measurement(msg, (writer!=null ? s=> writer(s.EscapeFormattingBraces(),new object[] {}) : (Action<string>)(s => Log.Debug(s.EscapeFormattingBraces()))));
        }

        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger("StopwatchHelper");

        public class Measurement : IDisposable
        {
            private readonly string _message;
            private readonly System.Diagnostics.Stopwatch _stopWatch;
            private readonly Action<string> _writer;

            public Measurement(string message, Action<string> writer)
            {
                _writer = writer;
                _stopWatch = System.Diagnostics.Stopwatch.StartNew();
                _message = message;
            }

            /// <summary>
            /// Timing can be read before disposal to get the whole milliseconds elapsed so far.
            /// </summary>
            public long Timing
            {
                get { return _stopWatch.ElapsedMilliseconds; }
            }

            /// <summary>
            /// Each Dispose stops the watch and writes again, so disposing twice writes twice.
            /// </summary>
            public void Dispose()
            {
                _stopWatch.Stop();
                LogTime();
            }

            /// <summary>
            /// N0 rounds to whole milliseconds with the culture's group separator, e.g. 1234.6 ms
            /// appears as "1,235" under an English culture.
            /// </summary>
            private void LogTime()
            {
                // The arguments are given in reverse order to match the format's indices.
                _writer(string.Format("{1} took '{0:N0} ms'", _stopWatch.Elapsed.TotalMilliseconds, _message));
            }
        }
    }
}
