using System;
using System.Collections.Generic;

namespace SharePointBySql
{
    /// <summary>
    /// treeMap holds the Names of the tree nodes from the top web (Common.website) down to the
    /// given web: each is the web's address without the trailing "/".
    /// </summary>
    class TreeNodeInfo
    {
        public List<string> treeMap { get; set; }

        public TreeNodeInfo(string webUrl)
        {
            string url = webUrl.TrimEnd('/');
            string top = Common.website.TrimEnd('/');
            treeMap = new List<string>();
            treeMap.Add(url.Substring(0, top.Length));
            foreach (string segment in url.Substring(top.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                treeMap.Add(treeMap[treeMap.Count - 1] + "/" + segment);
            }
        }
    }
}
