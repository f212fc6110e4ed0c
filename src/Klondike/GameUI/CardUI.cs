/*
 * Drives one card's visuals and pointer input through the shared GameData asset. Start sets the
 * rank and suit sprites. Dragging claims system.draggingCard if no card holds it and publishes the
 * pointer's world-space offset, and clicks set clickedCard or doubleClickedCard. While dragging,
 * the camera's Physics2DRaycaster hits only the Drops layer, and ending the drag restores Cards.
 */
using Klondike.Rules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace Klondike.GameUI
{

[RequireComponent(typeof(SortingGroup))]
public class CardUI : MonoBehaviour, 
    IInitializePotentialDragHandler, 
    IBeginDragHandler,
    IDragHandler, 
    IEndDragHandler,
    IPointerClickHandler
{
    
    private static class Layers {
        public static LayerMask cardsLayer = LayerMask.GetMask("Cards");
        public static LayerMask dropsLayer = LayerMask.GetMask("Drops");
    }
    
    public Card card;

    [SerializeField]
    private GameData system;
    
    [SerializeField]
    private CardSprites sprites;

    [SerializeField]
    private SpriteRenderer rank;
    [SerializeField]
    private SpriteRenderer suitBig;
    [SerializeField]
    private SpriteRenderer suitSmall;
    
    [SerializeField] 
    [Range(0, 1)]
    private float doubleClickDelay = .5f;
    
    [SerializeField] 
    private Color black = Color.black;
    [SerializeField] 
    private Color red = Color.red;

    private SortingGroup sortingGroup;
    private Physics2DRaycaster raycaster;
    public SortingGroup SortingGroup => gameObject.GetComponent(ref sortingGroup);

    private void Start() {
        rank.sprite = sprites.ForRank(card.Rank);
        rank.color = card.Suit.Red() ? red : black;

        suitSmall.sprite = suitBig.sprite = sprites.ForSuit(card.Suit);
    }

    public void OnInitializePotentialDrag(PointerEventData eventData) {
        // The press position is stored only when no card is being dragged, so an ongoing drag
        // keeps its own starting point.
        if (!system.draggingCard.IsValid) {
            system.dragCardPressPosition = transform.position;
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        if (!system.draggingCard.IsValid) {
            system.draggingCard = card;
        }

        // The raycaster is cached so that OnEndDrag can restore its mask, which means OnEndDrag
        // relies on OnBeginDrag having run on this card.
        raycaster = eventData.pressEventCamera.GetComponent<Physics2DRaycaster>();
        raycaster.eventMask = Layers.dropsLayer;
    }

    public void OnDrag(PointerEventData eventData) {
        if (system.draggingCard != card) {
            return;
        }

        var cam = eventData.pressEventCamera;
        // The offset is world-space motion since the press: pressing at world x 1, y 2 and moving
        // to x 3, y 2 gives x 2, y 0.
        system.dragCardPositionDelta = cam.ScreenToWorldPoint(eventData.position) - cam.ScreenToWorldPoint(eventData.pressPosition);
        dragWP = cam.ScreenToWorldPoint(eventData.position);
    }

    private Vector3 dragWP;
    private void OnDrawGizmos() {
        if (system.draggingCard != card) {
            return;
        }
        Gizmos.DrawWireSphere(dragWP, .1f);
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (system.draggingCard == card) {
            system.draggingCard = Card.Null;
        }
        raycaster.eventMask = Layers.cardsLayer;
    }

    private float lastClickTime;
    public void OnPointerClick(PointerEventData eventData) {
        // A second click within doubleClickDelay seconds counts as a double click and resets the
        // time, so a third click starts a new pair.
        if (lastClickTime > 0 && Time.time - lastClickTime < doubleClickDelay) {
            lastClickTime = 0;
            system.doubleClickedCard = card;
        }
        else {
            lastClickTime = Time.time;
            system.clickedCard = card;
        }
    }

    /// <summary>
    /// Zeroing the time makes the next click a single click.
    /// </summary>
    public void InvalidateDoubleClick() {
        lastClickTime = 0;
    }

}
}
