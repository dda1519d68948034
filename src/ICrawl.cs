/*
 * Crawling flag plus CrawlOntoGround, whose callback receives a ZombieLogic.
 */
using System;

public interface ICrawl
{
    bool isCrawling { get; set; }

    void CrawlOntoGround(Action<ZombieLogic> onOutOfGround);
}
