/*
 * Serves an HTTP endpoint that takes a JPEG face image by POST, passes the decoded image to the
 * IFaceTerminal worker's SearchFace and answers with JSON shaped as a Luna search response or a
 * LunaError. The constructor reads the listen address, port and path from Configuration. Start
 * must be called next; it serves one request at a time in an endless loop, and Stop stops and
 * closes the listener. Each request starts out as 201 Created. Method, path, per-list token and
 * content type are checked in that order, and the first failing check sets the status and error
 * fields.
 */
using Newtonsoft.Json;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using GarvaNex.LunaAceTerminal.Dtos;
using System.Net;
using System.Text.Json;

namespace GarvaNex.LunaAceTerminal
{
    public class LunaAceTerminal
    {
        private readonly HttpListener _listener;
        private readonly IFaceTerminal _worker;
        /// <summary>
        /// Maps each list_id query value to the token that the X-Auth-Token header must equal. A
        /// list_id that is not in the map is treated as unauthorized.
        /// </summary>
        private readonly Dictionary<string, string> _terminalTokens;
        private readonly Logger _logger;

        /// <summary>
        /// The request's absolute path must equal this exactly. If reading configuration throws, it
        /// stays empty, and since an absolute path begins with "/", every POST then gets 404.
        /// </summary>
        private readonly string _listenPath = string.Empty;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="worker">Устройство</param>
        /// <param name="terminalTokens">Terminal Token of each access point, by access point name (list_id)</param>
        public LunaAceTerminal(IFaceTerminal worker, Dictionary<string, string> terminalTokens)
        {
            _logger = new Logger("FaceTerminal");
            _listener = new HttpListener();
            _worker = worker;
            _terminalTokens = terminalTokens;
            // Configuration errors are only logged, so the object is still built, possibly with no
            // listen prefix and an empty path.
            try
            {
                var listenUri = $"http://{Configuration.GetValue("ListenAddress")}:{Configuration.GetValue("ListenPort")}/";
                _logger.Write(LogType.INFO, $"Listen: {listenUri}");
                _listener.Prefixes.Add(listenUri);
                _listenPath = Configuration.GetValue("ListenUrl");
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.ERROR, ex.Message, ex);
            }
        }

        /// <summary>
        /// Запуск обработчика запросов
        /// </summary>
        public async Task Start()
        {
            _logger.Write(LogType.INFO, $"Start http listener");
            try
            {
                // If the listener fails to start, the error is logged and Start returns, so its
                // task completes without serving anything.
                _listener.Start();
            }
            catch (Exception e)
            {
                _logger.Write(LogType.ERROR, $"Failed to start listener! {e.Message}");
                return;
            }

            while (true)
            {
                // The next request is awaited only after the previous response has been written,
                // so requests never overlap.
                var context = await _listener.GetContextAsync();
                var list_id = context.Request.QueryString.Get("list_id");
                var url = context.Request.Url?.AbsolutePath;
                var method = context.Request.HttpMethod;
                var token = context.Request.Headers["X-Auth-Token"];
                var contentType = context.Request.ContentType;

                _logger.Write(LogType.INFO, $"RQ: {context.Request.RemoteEndPoint.ToString()} {method} {context.Request.Url}");

                // These headers are set before any check, so every response carries them, error
                // responses included.
                context.Response.Headers.Add("content-type: application/json; charset=UTF-8");
                context.Response.Headers.Add("cache-control: no-store, no-cache, must-revalidate");
                context.Response.Headers.Add("pragma: no-cache");

                // The defaults assume success. The 50001 code and detail survive only when no
                // branch overrides them, which happens when SearchFace returns null and the status
                // becomes 406.
                var statusCode = (int)HttpStatusCode.Created;
                var statusDescription = "Created";
                var luna_error_code = 50001;
                var luna_detail = "Recognition is not acceptable at the moment";
                var jsonResponse = "";

                SkiaSharp.SKImage? img = null;

                if (method != "POST") //method not allowed
                {
                    statusCode = (int)HttpStatusCode.MethodNotAllowed;
                    statusDescription = "Method Not Allowed";
                    luna_error_code = 12021;
                    luna_detail = "Method not allowed";
                }
                else if (url != this._listenPath) //path not found
                {
                    statusCode = (int)HttpStatusCode.NotFound;
                    statusDescription = "Not Found";
                    luna_error_code = 12013;
                    luna_detail = "Page not found";
                }
                else if (string.IsNullOrEmpty(token) || !_terminalTokens.TryGetValue(list_id ?? "", out var terminalToken) || token != terminalToken) //not authorized
                {
                    statusCode = (int)HttpStatusCode.Unauthorized;
                    statusDescription = "Unauthorized";
                    luna_error_code = 12010;
                    luna_detail = "This resource need authorization headers";
                }
                else if (contentType != "image/jpeg") // bad content type
                {
                    statusCode = (int)HttpStatusCode.BadRequest;
                    statusDescription = "Bad Request";
                    luna_error_code = 12017;
                    luna_detail = "Bad content type";
                }
                else //recognition
                {
                    try
                    {
                        int readed;
                        var bufferSize = 65535;
                        var buffer = new byte[bufferSize];
                        var mem = new MemoryStream();
                        do
                        {
                            // The whole body is copied into memory in 65535-byte chunks until Read
                            // returns 0.
                            readed = context.Request.InputStream.Read(buffer, 0, bufferSize);
                            mem.Write(buffer, 0, readed);
                        }
                        while (readed > 0);
                        mem.Flush();
                        // The stream is rewound so the decoder reads from the first byte rather
                        // than from the end.
                        mem.Position = 0;
                        // An exception while reading leaves img null, and so does data that cannot
                        // be decoded. Either case falls to the 400 branch below.
                        img = SkiaSharp.SKImage.FromEncodedData(mem);
                    }
                    catch (Exception ex)
                    {
                        _logger.Write(LogType.ERROR, ex.Message, ex);
                    }
                    if (img is not null)
                    {
                        try
                        {
                            // A null result gives 406 with the default 50001 error. A non-null
                            // result keeps 201 and the serialized response.
                            var data = await _worker.SearchFace(img, list_id);
                            if (data is not null)
                            {
                                var dto = new Luna3SearchResponse();

                                // Only one candidate is ever returned. PersonName travels in
                                // UserData, and the detected face id fills both DescriptorId and
                                // Face.Id.
                                var candidate = new Candidate()
                                {
                                    DescriptorId = data.DetectedFaceId,
                                    ExternalId = data.ExternalId,
                                    PersonId = data.PersonId,
                                    Similarity = data.Score,
                                    UserData = data.PersonName
                                };

                                // Both rectangles are left as zero-valued objects; only the id and
                                // the detection score are filled in.
                                var face = new Face()
                                {
                                    Id = data.DetectedFaceId,
                                    Rect = new Rect(),
                                    RectISO = new RectISO(),
                                    Score = data.DetectionScore
                                };

                                dto.Face = face;
                                dto.Candidates = new List<Candidate>() { candidate };

                                jsonResponse = JsonConvert.SerializeObject(dto);
                            }
                            else
                            {
                                statusCode = (int)HttpStatusCode.NotAcceptable;
                                statusDescription = "Not Acceptable";
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the search or from serialization becomes 400 with
                            // code 50002.
                            statusCode = (int)HttpStatusCode.BadRequest;
                            statusDescription = "Bad request";
                            luna_error_code = 50002;
                            luna_detail = "Bad request";
                            _logger.Write(LogType.ERROR, ex.Message, ex);
                        }
                    }
                    else
                    {
                        statusCode = (int)HttpStatusCode.BadRequest;
                        statusDescription = "Bad Request";
                        luna_error_code = 50002;
                        luna_detail = "Bad request";
                    }
                }
                // The image is released on every path once the search is done, before the response
                // is written.
                img?.Dispose();

                // For any status other than 201, including 406, the body is replaced by the
                // LunaError JSON.
                if (statusCode != (int)HttpStatusCode.Created)
                {
                    var error = new LunaError()
                    {
                        ErrorCode = luna_error_code,
                        Detail = luna_detail,
                    };
                    jsonResponse = JsonConvert.SerializeObject(error);
                }

                context.Response.StatusCode = statusCode;
                context.Response.StatusDescription = statusDescription;
                
                _logger.Write(LogType.INFO, $"RS: {context.Response.StatusCode} {context.Response.StatusDescription} {jsonResponse}");

                try
                {
                    // Disposing the writer also closes the response output stream, which completes
                    // the response. A write failure is only logged, and the loop moves on to the
                    // next request.
                    using (var wr = new StreamWriter(context.Response.OutputStream))
                    {
                        await wr.WriteAsync(jsonResponse);
                        await wr.FlushAsync();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.ERROR, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Остановка
        /// </summary>
        public void Stop()
        {
            // Stop does nothing unless the listener is running, so calling it twice, or before
            // Start, is harmless.
            if(_listener.IsListening)
            {
                _listener.Stop();
                _listener.Close();
            }
        }
    }
}
