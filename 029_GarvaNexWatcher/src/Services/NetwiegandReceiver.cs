/*
 * Static event hub for NetWiegand inputs. Listeners and the watchdog call the Send methods, and
 * every subscriber to the matching static event receives the args. Because the events are static,
 * all instances and subclasses share one set of subscribers. Start and Stop are empty hooks that
 * NetWiegandEventsReceiver overrides.
 */
using GarvaNex.Common.Constants;
using System.Threading.Tasks;

namespace GarvaNex.Watcher.Services
{
    public class NetwiegandReceiver
    {
        /// <summary>
        /// Handlers return Task, but the Send methods do not await it. With several subscribers,
        /// invoking the multicast delegate yields only the last handler's task.
        /// </summary>
        public delegate Task CardEventHandler(CardEventArgs args);
        public delegate Task DoorSensorEventHandler(SensorEventArgs args);
        public delegate Task AccessGrantedEventHandler(SensorEventArgs args);
        public delegate Task AccessGrantedGatewayEventHandler(SensorEventArgs args);
        public delegate Task AccessDeniedEventHandler(SensorEventArgs args);

        public static event CardEventHandler OnCardReceived;
        public static event DoorSensorEventHandler OnDoorSensorReceived;
        public static event AccessGrantedEventHandler OnAccessGrantedReceived;
        public static event AccessGrantedGatewayEventHandler OnAccessGrantedGatewayReceived;
        public static event AccessDeniedEventHandler OnAccessDeniedReceived;
        public static event WatchDogEventHandler OnWatchDogElapsed;

        public virtual void Start() { }

        public virtual void Stop() { }

        public static void SendCardEvent(CardEventArgs args)
        {
            // With no subscribers the null-conditional skips the call, and the event is dropped.
            OnCardReceived?.Invoke(args);
        }

        public static void SendWatchDogEvent(WatchDogEventArgs args)
        {
            OnWatchDogElapsed?.Invoke(args);
        }

        public static void SendDoorSensorEvent(SensorEventArgs args)
        {
            OnDoorSensorReceived?.Invoke(args);
        }

        public static void SendAccessGrantedEvent(SensorEventArgs args)
        {
            OnAccessGrantedReceived?.Invoke(args);
        }

        public static void SendAccessGrantedGatewayEvent(SensorEventArgs args)
        {
            OnAccessGrantedGatewayReceived?.Invoke(args);
        }

        public static void SendAccessDeniedEvent(SensorEventArgs args)
        {
            OnAccessDeniedReceived?.Invoke(args);
        }

    }
}
