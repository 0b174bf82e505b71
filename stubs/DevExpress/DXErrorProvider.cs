// Stand-in for the DevExpress error provider (DevExpress.XtraEditors.DXErrorProvider) that RENVAFEN
// uses: the System.Windows.Forms ErrorProvider with ClearErrors.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.DXErrorProvider
{
	public class DXErrorProvider : ErrorProvider
	{
		public DXErrorProvider(IContainer container)
			: base(container)
		{
		}

		public void ClearErrors()
		{
			Clear();
		}
	}
}
