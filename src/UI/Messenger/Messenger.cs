namespace RainforestExcavator.UI.Messenger
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The Messenger is a class allowing objects to exchange messages.
    /// </summary>
    public class Messenger
    {
        #region Private members

        /// <summary>
        /// Guards the one-time creation of the default instance in the double-checked getter below.
        /// </summary>
        private static readonly object CreationLock = new object();

        // Stores the actions that should be executed. Note that
        // the Action is stored as a System.Object, and must be cast
        // again just before execution
        private static readonly ConcurrentDictionary<MessengerKey, object> Dictionary =
            new ConcurrentDictionary<MessengerKey, object>();

        private static Messenger _instance;

        #endregion // Private members

        #region Properties

        /// <summary>
        /// Gets the Messenger's default instance, allowing
        /// to register and send messages in a static manner.
        /// </summary>
        /// <value>The default.</value>
        public static Messenger Default
        {
            get
            {
                if (_instance == null)
                {
                    lock (CreationLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new Messenger();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion // Properties

        #region Constructors

        private Messenger()
        {
        }

        #endregion // Constructors

        #region MessengerKey class

        /// <summary>
        /// A key is the pair of recipient and context, so one recipient may hold one action per
        /// context.
        /// </summary>
        protected class MessengerKey
        {
            public MessengerKey(object recipient, object context)
            {
                Recipient = recipient;
                Context = context;
            }

            public object Recipient { get; private set; }

            public object Context { get; private set; }

            /// <inheritdoc />
            protected bool Equals(MessengerKey other)
            {
                // Uses object.Equals, so recipients or contexts that override Equals, such as
                // strings, match by value.
                return Equals(Recipient, other.Recipient) && Equals(Context, other.Context);
            }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((MessengerKey)obj);
            }

            /// <inheritdoc />
            public override int GetHashCode()
            {
                // 397 is an odd prime multiplier that spreads the two hashes; null parts count as
                // 0.
                return ((Recipient != null
                    ? Recipient.GetHashCode()
                    : 0) * 397)
                       ^ (Context != null
                           ? Context.GetHashCode()
                           : 0);
            }
        }

        #endregion // MessengerKey class

        #region Public methods

        /// <summary>
        /// Registers a recipient (<paramref name="recipient" />) for a given callback
        /// (<paramref name="action" />). The callback is invoked when a message of type
        /// <typeparamref name="T" /> is broadcasted using <see cref="Send{T}(T)" /> method.
        /// </summary>
        /// <typeparam name="T">The type of message that the recipient registers
        /// for.</typeparam>
        /// <param name="recipient">The recipient that will receive the broadcasted messages.
        /// Note that you can use <c>this</c> (<c>Me</c> in VB.NET)
        /// to register the current instance as recipient. Registering for <c>null</c> is not allowed.</param>
        /// <param name="action">The callback that will be invoked when a message of same type as
        /// <typeparamref name="T" /> is broadcasted.
        /// This method must take a single parameter of type <typeparamref name="T" />.
        /// </param>
        /// <remarks>Registering is equivalent to using the 
        /// <see cref="Register{T}(object, Action{T}, object)" /> method, with the context set to <c>null</c></remarks>
        public void Register<T>(object recipient, Action<T> action)
        {
            Register(recipient, action, null);
        }

        /// <summary>
        /// Registers a recipient (<paramref name="recipient" />) for a given context (<paramref name="context" />)
        /// and for a given callback
        /// (<paramref name="action" />). The callback is invoked when a message of type
        /// <typeparamref name="T" /> and a matching context are broadcasted using 
        /// <see cref="Send{T}(T, object)" /> method.
        /// </summary>
        /// <typeparam name="T">The type of message that the recipient registers
        /// for.</typeparam>
        /// <param name="recipient">The recipient that will receive the broadcasted messages.
        /// Note that you can use <c>this</c> (<c>Me</c> in VB.NET)
        /// to register the current instance as recipient. Registering for <c>null</c> is not allowed.</param>
        /// <param name="action">The callback that will be invoked when a message of same type as
        /// <typeparamref name="T" /> and with a context matching parameter <paramref name="context" /> is broadcasted.
        /// This method must take a single parameter of type <typeparamref name="T" />.
        /// </param>
        /// <param name="context">The context. Only messages sent with the same context will be received.</param>
        public void Register<T>(object recipient, Action<T> action, object context)
        {
            var key = new MessengerKey(recipient, context);
            // TryAdd keeps the first action: registering again with the same recipient and context
            // is silently ignored and does not replace it.
            Dictionary.TryAdd(key, action);
        }

        /// <summary>
        /// Unregisters a messager recipient completely. After this method is executed, the recipient will
        /// not receive any messages anymore.
        /// </summary>
        /// <param name="recipient">The recipient that must be unregistered.</param>
        public void Unregister(object recipient)
        {
            Unregister(recipient, null);
        }

        /// <summary>
        /// Unregisters a message recipient for a given context. After this method is executed, the recipient will
        /// not receive pass-by-pass messages that have the context matching parameter <paramref name="context" />.
        /// If the recipient was not registered for the given context, nothing is done.
        /// </summary>
        /// <param name="recipient">The recipient that must be unregistered.</param>
        /// <param name="context">Only messages with this context will be not received anymore.</param>
        public void Unregister(object recipient, object context)
        {
            object action;
            var key = new MessengerKey(recipient, context);

            Dictionary.TryRemove(key, out action);
        }

        /// <summary>
        /// Sends a message to registered recipients. The message will
        /// reach all recipients that are registered for this message type
        /// using one of the <see cref="Register{T}(object, Action{T})" />
        /// or one of its overloads.
        /// </summary>
        /// <typeparam name="T">The type of message that will be broadcasted.</typeparam>
        /// <param name="message">The message to broadcast.</param>
        public void Send<T>(T message)
        {
            Send(message, null);
        }

        /// <summary>
        /// Sends a message to registered recipients. The message will
        /// reach all recipients that are registered for this message type
        /// using one of the <see cref="Register{T}(object, Action{T})" />
        /// or one of its overloads.
        /// </summary>
        /// <typeparam name="T">The type of message that will be broadcasted.</typeparam>
        /// <param name="message">The message to broadcast.</param>
        /// <param name="context">A context used to filter which recipients will receive the message.
        /// Recipients can register for a specific context, and will not receive the broadcasted message
        /// if they do not use the same context.</param>
        public void Send<T>(T message, object context)
        {
            var actions =
                from r in Dictionary
                where Equals(r.Key.Context, context)
                select r.Value;
            // Actions are copied first so handlers can register or unregister during the send
            // without disturbing the loop.
            foreach (var action in actions.ToList())
            {
                // Every action with a matching context is tried; those registered for another
                // message type fail the cast and are skipped.
                var executeAction = action as Action<T>;
                executeAction?.Invoke(message);
            }
        }

        #endregion // Public methods
    }
}
