/*
 * Runs a background loop that keeps an HTTP GET open to a net Wiegand port URL and reads the
 * response as a stream of lines. Each non-empty line goes to a callback along with the access
 * point name. When a stream ends, stalls or fails, the loop sends a new request. It stops on
 * cancellation or a 404, and after a normal exit it awaits stopTask. State is reported only
 * through the setter callbacks, and StopListenerTaskAsync ends the loop by cancelling the token
 * source behind the token passed here.
 */
using GarvaNex.Common.Services;
using GarvaNex.Watcher.Models;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaNex.Watcher.Services;

/// <summary>
/// Класс с методами для слушателя
/// </summary>
public static class ListenerTasksService
{
    /// <summary>
    /// HttpClient - как же без него, родимого?
    /// </summary>
    public static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };

    /// <summary>
    /// Запуск инициированных задач слушателей
    /// </summary>
    public static async Task StartListenerTaskAsync(
        Logger logger,
        NetWiegandParameters parameters,
        Action<string, string> action,
        string taskName,
        Action<bool> setIsStarted,
        Action<bool> setIsEnabled,
        Action<DateTime> setRequestLastTime,
        Action<DateTime> setLastMessageTime,
        Func<Task> stopTask,
        CancellationToken cancellation)
    {
        // IsStarted is set before the loop and never reset here; StopListenerTaskAsync resets it.
        setIsStarted(true);

        logger.LogAccessPoint(NLog.LogLevel.Trace, parameters.AccessPointName, $"{taskName}: task started");

        try
        {
            await Task.Run(async () =>
            {
                while (!cancellation.IsCancellationRequested)
                {
                    // Запоминаем время запроса
                    setRequestLastTime(DateTime.Now);

                    try
                    {
                        using var request = new HttpRequestMessage(HttpMethod.Get, parameters.PortUrl);
                        request.Headers.Connection.Add("keep-alive");
                        // ResponseHeadersRead returns once the headers arrive, so the body can be
                        // read as it streams. The client's 40 second timeout covers this send,
                        // while the wait for each line is bounded by MessageWaitingTimeSeconds
                        // below.
                        using var response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellation);
                        response.EnsureSuccessStatusCode();

                        await using Stream stream = await response.Content.ReadAsStreamAsync(cancellation);
                        using StreamReader reader = new StreamReader(stream);

                        while (!cancellation.IsCancellationRequested)
                        {
                            var readLineTask = reader.ReadLineAsync();
                            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(parameters.MessageWaitingTimeSeconds), cancellation);

                            // Races the next line against a delay. If the delay wins, the inner
                            // loop ends, the response is disposed and a new request is sent.
                            // Example: with MessageWaitingTimeSeconds at 30, thirty seconds of
                            // silence triggers a reconnect.
                            if (await Task.WhenAny(readLineTask, timeoutTask) != readLineTask)
                                break;

                            var line = await readLineTask;

                            // Null means the server closed the stream, which also leads to a new
                            // request.
                            if (line == null)
                                break;

                            // Запоминаем время последней записи
                            setLastMessageTime(DateTime.Now);

                            // Empty lines still refresh the last message time but are not passed
                            // to the callback.
                            if (!string.IsNullOrEmpty(line))
                            {
                                // Пытаемся получить сообщение и слушать далее
                                action(line, parameters.AccessPointName);
                            }
                        }
                    }
                    catch (HttpRequestException e)
                        when (e.StatusCode == HttpStatusCode.NotFound)
                    {
                        logger.LogAccessPoint(NLog.LogLevel.Error, parameters.AccessPointName, $"{taskName} input not found!");
                        // A 404 disables the listener and leaves the loop for good, after which
                        // stopTask runs.
                        setIsEnabled(false);
                        break;
                    }
                    catch (WebException e)
                    {
                        logger.LogAccessPoint(NLog.LogLevel.Error, parameters.AccessPointName, $"{taskName}: {e.Message}");
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation the token did not request, such as a client timeout, is
                        // retried.
                        if (cancellation.IsCancellationRequested)
                            break;
                    }
                    catch (IOException e) when (e.Message == "The response ended prematurely.")
                    {
                    }
                    catch (Exception e)
                    {
                        logger.LogAccessPoint(NLog.LogLevel.Error, parameters.AccessPointName, $"Access granted: {e.Message}");
                        // Unexpected errors pause for 1 second before retrying. If cancellation
                        // fires during this delay, the exception escapes Task.Run and stopTask is
                        // skipped.
                        await Task.Delay(1000, cancellation);
                    }
                }

                await stopTask();
            }, cancellation);
        }
        catch (OperationCanceledException)
        {
            // Reached when cancellation escapes the loop through a delay or stops Task.Run before
            // it starts.
            logger.LogAccessPoint(NLog.LogLevel.Trace, parameters.AccessPointName, $"{taskName}: task canceled");
        }
        catch (Exception e)
        {
            logger.LogAccessPoint(NLog.LogLevel.Trace, parameters.AccessPointName, $"{taskName}: task failed - {e.Message}");
        }
    }

    /// <summary>
    /// Остановка задачи слушателя
    /// </summary>
    public static async Task StopListenerTaskAsync(
        Logger logger,
        NetWiegandParameters parameters,
        string taskName,
        Action<bool> setIsStarted,
        CancellationTokenSource cancellation)
    {
        // Cancelling only signals the loop; this method returns without waiting for the loop or
        // for stopTask to finish.
        cancellation?.Cancel();
        setIsStarted(false);
        logger.LogAccessPoint(NLog.LogLevel.Trace, parameters.AccessPointName, $"{taskName}: task stopped");
        await Task.CompletedTask;
    }
}
