using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AViewer.Entitys
{
    /// <summary>
    /// 查看页操作数据（缩放、阅读位置、翻页状态、未应用的遮文）
    /// </summary>
    internal class OperateData : INotifyPropertyChanged
    {
        /// <summary>
        /// A percentage, so 100 is actual size.
        /// </summary>
        private int zoomPercentage = 100;
        private double leaveAt;
        private bool canForward, canBackward, existUnApplyCover;

        public int ZoomPercentage { get => zoomPercentage; set => Set(ref zoomPercentage, value); }
        public double LeaveAt { get => leaveAt; set => Set(ref leaveAt, value); }
        public bool CanForward { get => canForward; set => Set(ref canForward, value); }
        public bool CanBackward { get => canBackward; set => Set(ref canBackward, value); }
        public bool ExistUnApplyCover { get => existUnApplyCover; set => Set(ref existUnApplyCover, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so bindings
        /// refresh each time.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
