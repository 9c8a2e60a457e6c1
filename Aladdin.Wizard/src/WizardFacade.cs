/*
 * Shows a wizard form for the given logic, blocks until it closes, then disposes it.
 */
namespace Aladdin.Wizard
{
	public class WizardFacade
	{
		public static void Run(IWizardLogic logic)
		{
			FWizard wizard = new FWizard(logic);
			
			using(wizard)
			{
				System.Windows.Forms.Application.Run(wizard);
			}
		}
	}
}
