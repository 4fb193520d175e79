/*
 * Lists language and region choices, named in Chinese, numbered zero to eight, ending with
 * "other".
 */
namespace AViewer.Service.Data
{
    internal enum Culture
    {
        /// <summary>
        /// 中文简体
        /// </summary>
        中文简体 = 0,
        中文繁体 = 1,
        中文香港 = 2,
        中文澳门 = 3,
        日语 = 4,
        朝鲜语 = 5,
        印度语 = 6,
        英语 = 7,
        其它 = 8
    }
}
