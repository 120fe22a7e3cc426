/*
 * Wraps a target object in a Castle DynamicProxy so that each intercepted call runs through
 * Intercept, which passes any exception to IOExceptionHelper.TranslateException and then rethrows
 * it. One shared generator and one stateless interceptor instance serve every proxy.
 */
using System;
using Castle.DynamicProxy;

namespace Telratro.FileSystem
{
    internal class IOExceptionWrapperInterceptor : IInterceptor
    {
        private static readonly ProxyGenerator _proxyGenerator = new ProxyGenerator();
        private static readonly IOExceptionWrapperInterceptor _instance = new IOExceptionWrapperInterceptor();

        private IOExceptionWrapperInterceptor()
        {
        }

        public static T InterceptInterface<T>(T target) where T : class
        {
            return _proxyGenerator.CreateInterfaceProxyWithTarget<T>(target, _instance);
        }

        public static T InterceptClass<T>(T target) where T : class
        {
            return _proxyGenerator.CreateClassProxyWithTarget<T>(target, _instance);
        }

        public void Intercept(IInvocation invocation)
        {
            try
            {
                invocation.Proceed();
            }
            catch (Exception ex)
            {
                IOExceptionHelper.TranslateException(ex);
                // A bare throw rethrows the caught exception with its stack intact whenever
                // TranslateException returns instead of throwing.
                throw;
            }
        }
    }
}
