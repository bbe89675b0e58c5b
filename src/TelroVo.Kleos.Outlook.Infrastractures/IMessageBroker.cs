/*
 * Publish and subscribe contract over type pairs T and Y; Subscribe returns an IDisposable.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IMessageBroker
    {
        void Publish<T, Y>(Y value);

        IDisposable Subscribe<T, Y>(Action<Y> action);

        void UnSubscribe<T, Y>(Action<Y> action);
    }
}
