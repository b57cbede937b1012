using Elvavo.RxEntityFramework;
using RxMES.Core.Model.Base;
using RxMES.Core.Model.BS;

namespace RxMES.Core.V2
{
    /// <summary>
    /// MES 테이블 저장소. 조건(SetFilter/SetFilter2)은 새 저장소를 돌려주므로 공유해도 됩니다; DAC는 호출할 때 넘깁니다.
    /// </summary>
    public static class MesCoreDB
    {
        public static EntityRepository<ProgramMenuV2> DB_BASE_ProgramMenu { get; } = new EntityRepository<ProgramMenuV2>();

        public static EntityRepository<Customer> DB_BS_Customer { get; } = new EntityRepository<Customer>();
    }
}
