using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavo.RxControls.Data.Entity
{
    /// <summary>
    /// 엔티티 기본 클래스: 속성 저장소(GetProperty/SetProperty), 변경 알림, 변경 상태(__IsNew/__IsUpdate/__IsRemove).
    /// A SetProperty that changes a value marks __IsUpdate and raises PropertyChanged (unless ModelRaiseEvent(false)).
    /// </summary>
    public abstract class BaseEntity : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private bool _raiseEvent = true;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotMapped] public bool __IsNew { get; set; }
        [NotMapped] public bool __IsUpdate { get; set; }
        [NotMapped] public bool __IsRemove { get; set; }

        protected T GetProperty<T>(string name)
        {
            return _values.TryGetValue(name, out var value) && value is T t ? t : default;
        }

        protected void SetProperty(string name, object value)
        {
            _values.TryGetValue(name, out var old);
            // 같은 참조라도 내용이 바뀌었을 수 있는 객체(Dictionary 등)는 다시 넣으면 변경으로 봅니다.
            if (Equals(old, value) && (value == null || value is string || value.GetType().IsValueType)) return;
            _values[name] = value;
            __IsUpdate = true;
            if (_raiseEvent) OnPropertyChanged(name);
        }

        /// <summary>
        /// 모델 이벤트 시작: 변경 상태(__IsUpdate)를 지우고, 이후 변경의 PropertyChanged 발생 여부를 정합니다.
        /// </summary>
        public void ModelRaiseEvent(bool isRaise = true)
        {
            _raiseEvent = isRaise;
            __IsUpdate = false;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 생성된 속성 코드(미리 만든 PropertyChangedEventArgs)가 부르는 알림 메서드.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
