using System;
using System.Threading;

namespace iMon.Provider.Common
{
    /// <summary>
    /// Интерфейс провайдера
    /// </summary>
#nullable enable
    public interface IMonitoringProvider
    {
        /// <summary>
        /// Обновить данные компонента мониторинга. Если объекта нет в кэше - добавит в кэш.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="sendToServer">True - отправит на сервер </param>
        void UpdateMonitoringComponent(object obj, bool sendToServer);

        /// <summary>
        /// Отправить статус
        /// </summary>
        /// <param name="status">Статус</param>
        /// <param name="id">Id элемента наблюдения (если не указан = to process)</param>
        /// <param name="send">Сразу отправить на сервер</param>
        void SendStatus(MonitoringItemStatus status, Guid? id = null, bool send = true);

        /// <summary>
        /// Убрать объект из мониторинга
        /// </summary>
        /// <param name="obj"></param>
        void RemoveMonitoringComponent(object obj);

        /// <summary>
        /// Добавить папку/путь мониторинга
        /// </summary>
        /// <param name="parent">Родительский элемент, должен существовать</param>
        /// <param name="path">Path/name</param>
        /// <returns>Id созданного компонента</returns>
        Guid AddFolder(IMonitoringComponent parent, string path);

        /// <summary>
        /// Returns the process component for null and null when the object is not registered.
        /// </summary>
        IMonitoringComponent? GetMonitoringComponent(object obj);

        /// <summary>
        /// Добавить объект в мониторинг, если сразу указан display имя или родительский элемент, будут назначены
        /// </summary>
        /// <param name="obj">любой объект чей-либо класс. Если указать MonitoringComponent или наследников - либо будет добавлен 
        /// новый объект, либо существующий перезапишется. В случае любого другого объекта, например собственного класса - привяжется информация,
        /// обрабатываемая внутри монитора автоматически</param>
        /// <param name="parent"></param>
        /// <param name="displayName">Имя объекта для отображения (переопределяет имя объекта, default = имя класса)</param>
        /// <param name="globalName">Глобальное уникальное имя объекта, например "ftp_connection" или var_data1 - если родительский объект <br />
        /// мониторинга будет еще не создан, то привязка произойдет сразу</param>
        IMonitoringComponent? AddMonitoringComponent(
            object obj,
            IMonitoringComponent parent = null,
            string displayName = "",
            string globalName = "", bool send = false);

        /// <summary>
        /// Сообщить об ошибке в консоль и в мониторинг
        /// </summary>
        /// <param name="message"></param>
        /// <param name="componentId"></param>
        void SendError(string message, Guid? componentId = null);

        /// <summary>
        /// Сообщить в консоль и в мониторинг
        /// </summary>
        /// <param name="message"></param>
        /// <param name="componentId"></param>
        void SendMessage(string message, Guid? componentId = null);

        /// <summary>
        /// Начать работу
        /// </summary>
        void Start();

        /// <summary>
        /// Начать работу
        /// </summary>
        void Start(CancellationToken cancellationToken);

        /// <summary>
        /// Остановить работу
        /// </summary>
        void Stop();
    }
    #nullable disable
}
