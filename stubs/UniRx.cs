// Small replacement for UniRx (namespaces UniRx and UniRx.Triggers), handing the Rx work on to System.Reactive.
// Time is the game's frame clock: Interval, Timer and Delay fire inside the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public struct Unit
    {
    }

    // Sends its current value to each new subscriber first.
    public class ReactiveProperty<T> : IObservable<T>
    {
        private readonly BehaviorSubject<T> _subject;

        public ReactiveProperty(T initialValue)
        {
            _subject = new BehaviorSubject<T>(initialValue);
        }

        public T Value
        {
            get => _subject.Value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(_subject.Value, value))
                {
                    _subject.OnNext(value);
                }
            }
        }

        public void SetValueAndForceNotify(T value) => _subject.OnNext(value);

        public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);
    }

    public class Subject<T> : IObservable<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> _subject = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => _subject.OnNext(value);

        public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);
    }

    public static class Observable
    {
        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, Engine.Scheduler);
        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, Engine.Scheduler);
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(sources);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, Engine.Scheduler);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => ObservableExtensions.Subscribe(source, onNext);

        // await on an observable: its last value, once it ends.
        public static TaskAwaiter<T> GetAwaiter<T>(this IObservable<T> source) => source.ToTask().GetAwaiter();

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target) =>
            Rx.TakeUntil(source, target.gameObject.Destroyed);

        // The current value, then each change seen from frame to frame, until the object is destroyed.
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class =>
            Engine.EveryUpdate
                .StartWith(0)
                .TakeWhile(_ => !(source is UnityEngine.Object target) || target)
                .Select(_ => propertySelector(source))
                .DistinctUntilChanged();

        public static IObservable<Unit> OnClickAsObservable(this Button button) =>
            Rx.FromEvent<UnityEngine.Events.UnityAction, Unit>(
                h => () => h(default),
                h => button.onClick.AddListener(h),
                h => button.onClick.RemoveListener(h));
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        // Each collider that enters the component's object's trigger.
        public static IObservable<Collider> OnTriggerEnterAsObservable(this Component component) =>
            component.gameObject.TriggerEntered.TakeUntilDestroy(component);
    }
}
