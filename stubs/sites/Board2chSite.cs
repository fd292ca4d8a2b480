public class Board2chSite
{
    public Board2chSite(string dataFile) { }
    public HttpResponseInfo Handle(HttpRequestInfo req) { return HttpResponseInfo.NotFound(); }
}
