using System.Windows.Forms;

namespace EVNETO.GUI.Control
{
    //セル内チェックボックスのマウスClickイベントを飛ばすdelegate
    public delegate void CheckBoxClickedHandler(
        int columnIndex,
        bool state);
}
