// Stand-in for GalaSoft MvvmLight (MvvmLightLibs), which no package registry serves here.
// Only the members the project calls: ObservableObject (RaisePropertyChanged, Set), ViewModelBase,
// RelayCommand, RelayCommand<T> and Messenger.Default (Send, Register, Unregister, with or without a token).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace GalaSoft.MvvmLight
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(GetPropertyName(propertyExpression));
        }

        protected bool Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }

            field = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(Expression<Func<T>> propertyExpression, ref T field, T newValue)
        {
            return Set(ref field, newValue, GetPropertyName(propertyExpression));
        }

        protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression body = propertyExpression.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException("Invalid argument", nameof(propertyExpression));
            }

            return body.Member.Name;
        }
    }

    public abstract class ViewModelBase : ObservableObject
    {
    }
}

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public virtual void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(Cast(parameter));
        }

        public virtual void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(Cast(parameter));
            }
        }

        private static T Cast(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }

            if (parameter is T value)
            {
                return value;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(target.IsEnum ? Enum.Parse(target, parameter.ToString()) : Convert.ChangeType(parameter, target));
        }
    }
}

namespace GalaSoft.MvvmLight.CommandWpf
{
    /// <summary>
    /// The WPF flavour of the command (MvvmLight's CommandWpf namespace); it works as the plain one.
    /// </summary>
    public class RelayCommand : Command.RelayCommand
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}

namespace GalaSoft.MvvmLight.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);

        void Register<TMessage>(object recipient, object token, Action<TMessage> action);

        void Send<TMessage>(TMessage message);

        void Send<TMessage>(TMessage message, object token);

        void Unregister<TMessage>(object recipient);

        void Unregister<TMessage>(object recipient, object token);

        void Unregister<TMessage>(object recipient, Action<TMessage> action);
    }

    /// <summary>
    /// Delivers a message to the recipients registered for its exact type and the same token (or none).
    /// </summary>
    public class Messenger : IMessenger
    {
        private static readonly object CreationLock = new object();
        private static IMessenger _defaultInstance;

        private readonly List<Registration> _registrations = new List<Registration>();

        public static IMessenger Default
        {
            get
            {
                lock (CreationLock)
                {
                    return _defaultInstance ?? (_defaultInstance = new Messenger());
                }
            }
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Register(recipient, null, action);
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (_registrations)
            {
                _registrations.Add(new Registration(typeof(TMessage), recipient, token, action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null);
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Registration> targets;
            lock (_registrations)
            {
                targets = _registrations.Where(r => r.MessageType == typeof(TMessage) && Equals(r.Token, token)).ToList();
            }

            foreach (Registration registration in targets)
            {
                ((Action<TMessage>)registration.Action)(message);
            }
        }

        public void Unregister<TMessage>(object recipient)
        {
            Remove(r => r.MessageType == typeof(TMessage) && ReferenceEquals(r.Recipient, recipient));
        }

        public void Unregister<TMessage>(object recipient, object token)
        {
            Remove(r => r.MessageType == typeof(TMessage) && ReferenceEquals(r.Recipient, recipient) && Equals(r.Token, token));
        }

        public void Unregister<TMessage>(object recipient, Action<TMessage> action)
        {
            Remove(r => r.MessageType == typeof(TMessage) && ReferenceEquals(r.Recipient, recipient) && Equals(r.Action, action));
        }

        private void Remove(Predicate<Registration> match)
        {
            lock (_registrations)
            {
                _registrations.RemoveAll(match);
            }
        }

        private class Registration
        {
            public Registration(Type messageType, object recipient, object token, Delegate action)
            {
                MessageType = messageType;
                Recipient = recipient;
                Token = token;
                Action = action;
            }

            public Type MessageType { get; }

            public object Recipient { get; }

            public object Token { get; }

            public Delegate Action { get; }
        }
    }
}
