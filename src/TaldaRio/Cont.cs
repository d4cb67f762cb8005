using System;

namespace TaldaRio
{
    /// <summary>
    /// Continuations: a ContT&lt;T&gt; is an asynchronous computation that hands a T to the callback it is run with.
    /// </summary>
    public static class Cont
    {
        public class ContT<T>
        {
            private readonly Action<Action<T>> body;

            public ContT(Action<Action<T>> body)
            {
                this.body = body;
            }

            public void Run(Action<T> onResult)
            {
                body(onResult);
            }

            public void Run()
            {
                body(_ => { });
            }

            public ContT<U> MapCont<U>(Func<T, U> map)
            {
                return new ContT<U>(onResult => body(value => onResult(map(value))));
            }

            public ContT<T> MapCont(Action<T> action)
            {
                return new ContT<T>(onResult => body(value =>
                {
                    action(value);
                    onResult(value);
                }));
            }
        }

        public static void Run<T>(ContT<T> cont)
        {
            cont.Run();
        }

        public static ContT<U> MapCont<T, U>(ContT<T> cont, Func<T, U> map)
        {
            return cont.MapCont(map);
        }

        public static ContT<T> MapCont<T>(ContT<T> cont, Action<T> action)
        {
            return cont.MapCont(action);
        }

        /// <summary>
        /// Runs body(i) for i from 'from' up to 'to' (excluded), one after the other, while each yields true.
        /// Yields true if the loop ran to its end.
        /// </summary>
        public static ContT<bool> For(int from, int to, Func<int, ContT<bool>> body)
        {
            return new ContT<bool>(onResult => Loop(from, to, body, onResult));
        }

        private static void Loop(int i, int to, Func<int, ContT<bool>> body, Action<bool> onResult)
        {
            if (i >= to)
            {
                onResult(true);
                return;
            }
            body(i).Run(goOn =>
            {
                if (goOn)
                    Loop(i + 1, to, body, onResult);
                else
                    onResult(false);
            });
        }
    }
}
