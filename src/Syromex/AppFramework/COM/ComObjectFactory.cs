/*
 * Implements a COM class factory that lets a local-server process hand out instances of a managed
 * class to out-of-process clients. Each factory adds itself to ComServer.ComClassManager when it
 * is constructed. RegisterClassObject must then be called to publish the factory under its class
 * id, and Dispose or the finalizer revokes that registration through the stored cookie.
 * CreateInstance refuses aggregation and builds the object through the class's public
 * parameterless constructor. The singleton subclass caches the first object it creates and returns
 * that object to every later request.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel.Design.Serialization;
using System.Security.Principal;
using System.Security.Policy;

using Trace = System.Diagnostics.Trace;
using Debug = System.Diagnostics.Debug;

namespace Syromex.AppFramework.COM
{
    [ComVisible(false)]
    class ComObjectFactory : IClassFactory, IDisposable
    {
        const int E_NOINTERFACE = unchecked((int)0x80004002);

        Type comClass;
        Guid classId;
        string className;
        RegistrationConnectionType connectType;
        /// <summary>
        /// A value of -1 means the factory is not registered; RevokeClassObject checks for it, so
        /// Dispose and the finalizer revoke the registration at most once between them.
        /// </summary>
        int registerCookie;

        static RegistrationServices msRegSvc = new RegistrationServices();

        public ComObjectFactory(Type comClass, Guid classId, string className, RegistrationConnectionType connectType)
        {
            this.comClass = comClass;
            this.classId = classId;
            this.className = className;
            this.connectType = connectType;
            registerCookie = -1;

            ComServer.ComClassManager.AddObjectFactory(this);
        }

        ~ComObjectFactory()
        {
            Dispose(false);
        }
        #region IDisposable 成员

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            RevokeClassObject();
        }
        #endregion

        private void RevokeClassObject()
        {
            if (registerCookie != -1)
            {
                try
                {
                    COMNative.CoRevokeClassObject(registerCookie);
                }
                catch { }

                // The cookie is reset even when the revoke call throws, so a repeated Dispose does
                // nothing.
                registerCookie = -1;
            }
        }

        /// <summary>
        /// A new registration overwrites any earlier cookie, and connectType is cast to REGCLS by
        /// its number, so its values must line up with the REGCLS flags.
        /// </summary>
        public void RegisterClassObject()
        {
            //在LOCAL_SERVER, 也需要LockServer，否则客户端会在Release后关闭EXE
            registerCookie = COMNative.CoRegisterClassObject(
                        classId, this,
                        CLSCTX.LOCAL_SERVER,
                        (REGCLS)connectType);
        }

        #region IClassFactory 成员

        public int LockServer(bool flock)
        {
            int ret = COMNative.CoLockObjectExternal(this, flock, true);
            // Besides the COM external lock, the lock change is also reported to
            // ComServer.CountObject.
            ComServer.CountObject(flock);
            return ret;
        }

        public virtual int CreateInstance(
            [MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
            Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppvObject)
        {
            Trace.WriteLine("ComObjectFactory.CreateInstance");
            ppvObject = null;
            if (pUnkOuter != null)
            {
                //不支持组合
                return COMNative.CLASS_E_NOAGGREGATION;
            }
            // For example, a request for IUnknown or for any interface the class implements is
            // accepted, while an unrelated GUID gets E_NOINTERFACE.
            if (riid == classId || riid == typeof(IDispatch).GUID || riid == typeof(IUnknown).GUID
                || IsMyInterface(riid))
            {
                // An empty type array selects the public parameterless constructor; if the class
                // has none, the call returns E_NOINTERFACE even though the interface matched.
                ConstructorInfo ctor = comClass.GetConstructor(new Type[0]);
                if (ctor != null)
                {
                    // The empty argument array matches the parameterless constructor, and Invoke
                    // runs it.
                    InstanceDescriptor d = new InstanceDescriptor(ctor, new object[] { }, false);
                    ppvObject = d.Invoke();
                    return 0;
                }
                else
                {
                    return E_NOINTERFACE;
                }
            }
            else
            {
                return E_NOINTERFACE;
            }
        }

        private bool IsMyInterface(Guid riid)
        {
            Type[] interfaces = comClass.GetInterfaces();
            foreach (Type it in interfaces)
            {
                // GetInterfaces includes inherited interfaces, and the first matching GUID ends
                // the search.
                if (it.GUID == riid)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }

    class ComObjectSingletonFactory : ComObjectFactory
    {
        object inst = null;

        public ComObjectSingletonFactory(Type comClass, Guid classId, string className, RegistrationConnectionType connectType)
            : base(comClass, classId, className, connectType)
        {
        }

        public override int CreateInstance([MarshalAs(UnmanagedType.Interface)] object pUnkOuter, Guid riid, 
            [MarshalAs(UnmanagedType.Interface)] out object ppvObject)
        {
            Trace.WriteLine("ComObjectSingletonFactory.CreateInstance");
            int ret;
            // If the base call fails, inst stays null and the error is returned, so the next
            // request tries again.
            if (inst == null)
            {
                ret = base.CreateInstance(pUnkOuter, riid, out inst);
            }
            else
            {
                // Once an object is cached, later calls return it with success whatever riid or
                // pUnkOuter they pass.
                ret = 0;
            }
            ppvObject = inst;
            return ret;
        }
    }

}
