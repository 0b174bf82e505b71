/*
 * Wraps a company for the picker list. It forwards ID, Description, Location and ToString to the
 * wrapped company, and ToCompany returns that same instance.
 */
namespace TALDAVIA.DC {
	public class SOLRORELCompanyProxy : ICompanyProxy {
		internal readonly ICompany _company;

		public string ID {
			get {
				return _company.ID;
			}
		}


		public string Description{
			get {
				return _company.Description;
			}
		}

		public string Location {
			get {
				return _company.Location;
			}
		}

		public SOLRORELCompanyProxy(ICompany company) {
			_company = company;
		}

		public ICompany ToCompany() {
			return _company;
		}

		public override string ToString() {
			return _company.ToString();
		}
	}
}
