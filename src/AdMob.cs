/// <summary>
/// Every member here has an empty body, so constructing this class or calling its methods has no
/// effect.
/// </summary>
public class AdMob {
    public AdMob() {
    }
    public void ShowBanner() {
    }
    public void HideBanner() {
    }
    private void adViewDidReceiveAdEvent() {
    }
}
