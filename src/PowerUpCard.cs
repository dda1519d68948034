using System;

/// <summary>
/// A power-up card the player owns, kept in the current save's UpgradeData.powerupCardData.
/// </summary>
[Serializable]
public class PowerUpCard
{
    public PowerUp.Genre genre;
    public int amount;

    /// <summary>
    /// For the serialiser.
    /// </summary>
    private PowerUpCard()
    {
    }

    public PowerUpCard(PowerUp.Genre _genre, int _amount)
    {
        genre = _genre;
        amount = _amount;
    }

    /// <summary>
    /// The player's card of this genre, or null when there is none.
    /// </summary>
    public static PowerUpCard getCard(PowerUp.Genre genre)
    {
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupCardData.Find(card => card.genre == genre);
    }

    /// <summary>
    /// Adds amount to the card of this genre, creating the card when the player has none.
    /// </summary>
    public static void addCard(PowerUp.Genre genre, int amount)
    {
        PowerUpCard card = getCard(genre);
        if (card == null)
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupCardData.Add(new PowerUpCard(genre, amount));
        else
            card.amount += amount;
    }
}
