using System.Collections.Generic;

namespace JalveTec.Common
{
    /// <summary>
    /// 탭에 띄울 컴포넌트의 정보: 넘길 매개변수.
    /// </summary>
    public class ComponentMetadata
    {
        public Dictionary<string, object> ComponentParameters { get; set; } = new Dictionary<string, object>();
    }
}
