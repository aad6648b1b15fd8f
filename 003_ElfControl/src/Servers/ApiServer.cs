/*
 * Client calls to a backend at RuntimeData.Ip on port 6868: a file upload and a form-encoded
 * feedback post. Each call decodes the UTF-8 JSON response into a DTO. Each call creates and
 * disposes its own WebClient. Nothing is caught here, so network or HTTP errors reach the caller
 * as exceptions. The DTOs below mirror the response JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ElfControl.Servers;

/// <summary>
/// API服务器
/// </summary>
static class ApiServer
{
    /// <summary>
    /// Rebuilt on every access, so a change to RuntimeData.Ip applies to the next call.
    /// </summary>
    static string Host => "http://" + RuntimeData.Ip + ":6868";

    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="fileName">本地文件完整路径</param>
    /// <returns></returns>
    public static async Task<UploadResponse> UploadFile(string fileName)
    {
        using WebClient client = new WebClient();

        // UploadFileTaskAsync sends the file as a multipart/form-data POST.
        byte[] data = await client.UploadFileTaskAsync(Host + "/Base_Manage/Upload/UploadFileByForm", fileName);
        if (data != null)
        {
            string json = System.Text.Encoding.UTF8.GetString(data);
            // A body that does not match UploadResponse leaves unmatched fields null, while
            // malformed JSON throws to the caller.
            return JsonConvert.DeserializeObject<UploadResponse>(json);
        }

        return null;
    }

    /// <summary>
    /// 投诉和建议
    /// </summary>
    /// <param name="issue">问题</param>
    /// <param name="contact">联系方式</param>
    /// <param name="pathList">图片路径列表</param>
    /// <returns></returns>
    public static async Task<AjaxResult<bool>> Feedback(string issue, string contact, List<string> pathList)
    {
        using WebClient client = new WebClient();

        var postData = new System.Text.StringBuilder();

        postData.Append("Issue=" + WebUtility.UrlEncode(issue));
        postData.Append("&Contact=" + WebUtility.UrlEncode(contact));
        // All image paths go into one field, joined with ";". An empty list sends an empty value,
        // and a null list makes string.Join throw.
        postData.Append("&ImagePaths=" + WebUtility.UrlEncode(string.Join(";", pathList)));
        postData.Append("&Notify=true");

        var sendData = System.Text.Encoding.UTF8.GetBytes(postData.ToString());

        client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
        client.Headers.Add("ContentLength", sendData.Length.ToString());

        // The raw UTF-8 bytes of the form string are posted with an explicit "POST" method.
        byte[] data = await client.UploadDataTaskAsync(Host + "/Api/Feedback", "POST", sendData);

        if (data != null)
        {
            string json = System.Text.Encoding.UTF8.GetString(data);
            return JsonConvert.DeserializeObject<AjaxResult<bool>>(json);
        }

        return null;
    }
}


public class UploadResponse
{
    /// <summary>
    /// 文件名
    /// </summary>
    public string name { get; set; }

    public string status { get; set; }

    /// <summary>
    /// 文件访问地址
    /// </summary>
    public string url { get; set; }

    /// <summary>
    /// 文件相对路径
    /// </summary>
    public string path { get; set; }
}

/// <summary>
/// Ajax结果
/// </summary>
public class AjaxResult
{
    /// <summary>
    /// 错误码
    /// </summary>
    public int ErrorCode { get; set; }

    /// <summary>
    /// 提示信息
    /// </summary>
    public string Msg { get; set; }

    /// <summary>
    /// 是否成功
    /// </summary>
    public bool Success { get; set; } = true;
}

/// <summary>
/// 泛型Ajax结果
/// </summary>
/// <typeparam name="T">类型</typeparam>
public class AjaxResult<T> : AjaxResult
{
    /// <summary>
    /// 数据
    /// </summary>
    public T Data { get; set; }
}
