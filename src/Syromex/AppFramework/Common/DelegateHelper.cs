/*
 * Invokes a multicast delegate one subscriber at a time. A subscriber that fails with a
 * COMException, InvalidCastException or TargetInvocationException is dropped from the chain, and
 * the remaining subscribers still run. The four overloads cover any delegate with loose arguments
 * and the EventHandler signature, and each either returns the pruned chain or writes it back
 * through a ref parameter. Any other exception type is not caught, so it leaves the loop and the
 * subscribers after the one that threw are skipped.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Common
{
    public static class DelegateHelper
    {
        static Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        static Guid IID_IConnectionPoint = new Guid("50BBBF5E-DC59-4814-9C4E-A90C1AA8DDB9");

        /// <summary>
        /// The caller must store the returned chain back into its field, or a failed subscriber is
        /// called again next time. Example: for a chain a+b+c where b throws a COMException, a and
        /// c still run and a+c is returned. A null chain comes back as null.
        /// </summary>
        public static Delegate Call(Delegate This, params object[] args)
        {
            if (This != null)
            {
                // The invocation list is a snapshot taken before the loop, so reassigning This
                // while removing subscribers does not change which callbacks are visited.
                Delegate[] delegates = This.GetInvocationList();
                foreach (Delegate cb in delegates)
                {
                    try
                    {
                        // DynamicInvoke wraps anything the subscriber throws in a
                        // TargetInvocationException, so here any throwing subscriber is removed.
                        cb.DynamicInvoke(args);
                    }
                    catch (COMException)
                    {
                        This = Delegate.Remove(This, cb);
                    }
                    catch (InvalidCastException )/* COMException from COM to .net*/
                    {
                        This = Delegate.Remove(This, cb);
                    }
                    catch (TargetInvocationException e)
                    {
                        // Only this overload prints the message before dropping the subscriber.
                        System.Console.WriteLine(e.Message);
                        This = Delegate.Remove(This, cb);
                    }
                }
            }
            return This;
        }
        public static void Call(ref Delegate This, params object[] args)
        {
            if (This != null)
            {
                Delegate[] delegates = This.GetInvocationList();
                foreach (Delegate cb in delegates)
                {
                    try
                    {
                        cb.DynamicInvoke(args);
                    }
                    catch (COMException)
                    {
                        This=Delegate.Remove(This,cb);
                    }
                    catch (InvalidCastException )/* COMException from COM to .net*/
                    {
                        This = Delegate.Remove(This, cb);
                    }
                    catch (TargetInvocationException )
                    {
                        This = Delegate.Remove(This, cb);
                    }
                }
            }
        }
        /// <summary>
        /// Handlers are called directly rather than through DynamicInvoke, so their exceptions
        /// arrive unwrapped: only handlers that throw one of the three caught types are removed.
        /// </summary>
        public static EventHandler Call(EventHandler This, object sender, EventArgs e)
        {
            if (This != null)
            {
                Delegate[] delegates = This.GetInvocationList();
                foreach (Delegate cb in delegates)
                {
                    try
                    {
                        ((EventHandler)cb)(sender, e);
                    }
                    catch (COMException)
                    {
                        // Removing the last handler leaves null.
                        This = (EventHandler)Delegate.Remove(This,cb);
                    }
                    catch (InvalidCastException )/* COMException from COM to .net*/
                    {
                     This=(EventHandler)Delegate.Remove(This,cb);
                    }
                    catch (TargetInvocationException )
                    {
                         This=(EventHandler)Delegate.Remove(This,cb);
                    }
                }
            }
            return This;
        }
        public static void Call(ref EventHandler This, object sender, EventArgs e)
        {
            if (This != null)
            {
                Delegate[] delegates = This.GetInvocationList();
                foreach (Delegate cb in delegates)
                {
                    try
                    {
                        ((EventHandler)cb)(sender, e);
                    }
                    catch (COMException)
                    {
                        This = (EventHandler)Delegate.Remove(This,cb);
                    }
                    catch (InvalidCastException )/* COMException from COM to .net*/
                    {
                        This = (EventHandler)Delegate.Remove(This, cb);
                    }
                    catch (TargetInvocationException )
                    {
                        This = (EventHandler)Delegate.Remove(This, cb);
                    }
                }
            }
        }
    }
}
